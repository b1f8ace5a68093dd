namespace Dashboard.Backend.BLL.Services
{
    /// <summary>
    /// Outcome of a database backup: file location, size in bytes and creation time.
    /// </summary>
    public class BackupResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public string FilePath { get; set; }
        public long FileSizeBytes { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
