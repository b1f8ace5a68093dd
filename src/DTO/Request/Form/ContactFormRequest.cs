namespace Dashboard.Backend.BLL.DTO.Request.Form
{
    /// <summary>
    /// The public contact form; the three consent flags are stored as text.
    /// </summary>
    public class ContactFormRequest
    {
        public string name { get; set; }
        public string phone { get; set; }
        public string email { get; set; }
        public string tckn { get; set; }
        public string message { get; set; }
        public string subject { get; set; }
        public string purpose { get; set; }
        public bool newsletter { get; set; }
        public bool kvkk { get; set; }
        public bool condition { get; set; }
    }
}
