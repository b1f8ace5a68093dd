/*
 * Form data as a list of name and value string pairs; the constructor creates the list, so Data
 * starts empty rather than null.
 */
using System.Collections.Generic;

namespace Dashboard.Backend.BLL.DTO.Response.Form
{
    public class FormDataDto
    {
        public FormDataDto()
        {
            Data = new List<FormDataItem>();
        }

        public List<FormDataItem> Data  { get; set; }
    }

    public class FormDataItem
    {
        public string name { get; set; }
        public string value { get; set; }
    }
}
