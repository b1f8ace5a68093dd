/*
 * Paged form listing result typed by T, holding status, total count, page, message, field names,
 * and file-related lists and counts.
 */
using System.Collections.Generic;

namespace Dashboard.Backend.BLL.DTO.Response.Form
{
    public class FormResponseDto<T>
    {
        /// <summary>
        /// Fields and ContainsFileDatas start as empty lists, but Datas is not created here and
        /// stays null until assigned.
        /// </summary>
        public FormResponseDto()
        {
            Fields = new List<string>();
            ContainsFileDatas = new List<string>();
        }

        public bool Status { get; set; }
        public int TotalCount { get; set; }
        public int Page { get; set; }
        public string Message { get; set; }
        public List<string> Fields { get; set; }
        public List<T> Datas { get; set; }
        public List<string> ContainsFileDatas { get; set; }
        public int ContainsFileCount { get; set; }

        public int NotContainsFileCount { get; set; }

    }
}
