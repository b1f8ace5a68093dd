namespace Dashboard.Backend.BLL.DTO.Request.Container
{
    /// <summary>
    /// Renames or restyles an existing container.
    /// </summary>
    public class UpdateContainerDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string CSS { get; set; }
    }
}
