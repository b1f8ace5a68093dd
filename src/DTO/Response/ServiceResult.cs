namespace Dashboard.Backend.BLL.DTO.Response
{
    /// <summary>
    /// What a service returns; ErrorCode names the kind of failure where the caller needs it.
    /// </summary>
    public class ServiceResult<T>
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public T Data { get; set; }
        public string ErrorCode { get; set; }

        public static ServiceResult<T> Ok(T data, string message) =>
            new ServiceResult<T> { Success = true, Data = data, Message = message };

        public static ServiceResult<T> Fail(string message, string errorCode = null) =>
            new ServiceResult<T> { Success = false, Message = message, ErrorCode = errorCode };
    }
}
