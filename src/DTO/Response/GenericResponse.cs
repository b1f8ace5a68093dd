namespace Dashboard.Backend.BLL.DTO.Response
{
    /// <summary>
    /// What a manager returns: success starts false and data null until the manager sets them.
    /// </summary>
    public class GenericResponse<T>
    {
        public bool success { get; set; }
        public string message { get; set; }
        public T data { get; set; }
    }
}
