/*
 * Stores a public contact-form submission. Uploaded files are first written to disk under random
 * names, and then a Form row is created. Each field and each stored file name is saved as its own
 * FormData name/value row, linked by the new form's ID. File count and extensions are checked
 * before anything is written. The TCKN value is encrypted with GenericHelper.Encrypt before
 * storage, and the client IP is taken from the current HttpContext.
 */
using Dashboard.Backend.BLL.DTO.Request.Form;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Dashboard.Backend.BLL.Managers
{
    public class FormManager : IFormManager
    {
        private readonly IFormService _formService;
        private readonly IPageService _pageService;
        private readonly IConfiguration _configuration;
        private readonly ISettingService _settingService;
        private readonly IMailService _mailService;
        private readonly ILogger<FormManager> _logger;
        private readonly IFormDataService _formDataService;
        private readonly IHttpContextAccessor _httpContextAccessor;


        public FormManager(IFormService formService, IHttpContextAccessor httpContextAccessor, IFormDataService formDataService, ILogger<FormManager> logger, IMailService mailService, ISettingService settingService, IConfiguration configuration, IPageService pageService)
        {
            _formService = formService;
            _httpContextAccessor = httpContextAccessor;
            _formDataService = formDataService;
            _logger = logger;
            _mailService = mailService;
            _settingService = settingService;
            _configuration = configuration;
            _pageService = pageService;
        }

        /// <summary>
        /// Files are saved before the Form row is inserted. Any exception propagates unchanged to
        /// the caller, because the catch only rethrows.
        /// </summary>
        public async Task<GenericResponse<object>> AddContactFormAsync(ContactFormRequest req, List<IFormFile> files, string lang)
        {
            GenericResponse<object> res = new GenericResponse<object>();


            try
            {
                // FRM_Type 1 and FRM_Status 0 are set the same way for every contact submission.
                // FRM_Date uses local server time.
                Form newForm = new Form
                {
                    FRM_Title = "İletişim Formu",
                    FRM_Date = System.DateTime.Now,
                    FRM_Type = 1,
                    FRM_Status = 0

                };



                // formDatas holds the request fields and fileDatas holds the stored file names.
                // The file rows are appended after the fields.
                List<FormData> formDatas = new List<FormData>();
                List<FormData> fileDatas = new List<FormData>();

                // More than five files, or a file the server would run (SafePathHelper's blocked
                // extensions), is rejected before anything is written, so the next check only needs
                // a nonzero count.
                if (files.Count > 5 || files.Any(f => SafePathHelper.IsBlockedServerFile(f.FileName)))
                {
                    res.success = false;
                    res.message = "FileUploadError.";
                    return res;

                }


                // The upper bound repeats the earlier check, so any list of one to five files
                // reaches this block.
                if (files.Count > 0 && files.Count < 6)
                {


                    // The directory comes from GeneralSettings:formFilePath and is created on
                    // first use.
                    var uploadPath = _configuration["GeneralSettings:formFilePath"];

                    if (!Directory.Exists(uploadPath))
                    {
                        Directory.CreateDirectory(uploadPath);
                    }

                    int i = 0;
                    foreach (var file in files)
                    {
                        // The stored name is a new GUID plus whatever SafePathHelper.SafeExtension
                        // returns for the client's file name, and SafePathHelper.Combine joins it
                        // to the upload directory. Only the stored name, not the client's, goes
                        // into FDT_Value.
                        var filename = Guid.NewGuid().ToString()
                            + SafePathHelper.SafeExtension(file.FileName);
                        var filePath = SafePathHelper.Combine(uploadPath, filename);

                        using (var stream = new FileStream(filePath, FileMode.Create))
                        {
                            await file.CopyToAsync(stream);
                        }

                        // i is incremented before it is used, so the rows are named File-1 through
                        // File-5 in upload order.
                        i++;
                        var fileData = new FormData
                        {
                            FDT_Name = "File-" + i.ToString(),
                            FDT_Value = filename
                        };
                        fileDatas.Add(fileData);

                    }

                }


                // The form row is inserted first because its FRM_ID, read from resultAdd.Data,
                // becomes FDT_FormID on every FormData row below.
                var resultAdd = await _formService.Add(newForm);

                formDatas.Add(new FormData() { FDT_Name = "Name", FDT_Value = !string.IsNullOrEmpty(req.name) ? req.name : "" });
                formDatas.Add(new FormData() { FDT_Name = "Phone", FDT_Value = !string.IsNullOrEmpty(req.phone) ? req.phone : "" });
                formDatas.Add(new FormData() { FDT_Name = "Email", FDT_Value = !string.IsNullOrEmpty(req.email) ? req.email : "" });
                // TCKN is the only value encrypted before storage. Missing optional text fields
                // are stored as empty strings, while Subject and Purpose are stored exactly as
                // received.
                formDatas.Add(new FormData() { FDT_Name = "TCKN", FDT_Value = !string.IsNullOrEmpty(req.tckn) ? GenericHelper.Encrypt(req.tckn, _configuration) : "" });
                formDatas.Add(new FormData() { FDT_Name = "Message", FDT_Value = !string.IsNullOrEmpty(req.message) ? req.message : "" });
                formDatas.Add(new FormData() { FDT_Name = "Subject", FDT_Value = req.subject });
                formDatas.Add(new FormData() { FDT_Name = "Purpose", FDT_Value = req.purpose });
                formDatas.Add(new FormData() { FDT_Name = "Subscription", FDT_Value = !string.IsNullOrEmpty(req.newsletter.ToString()) ? req.newsletter.ToString() : "" });
                formDatas.Add(new FormData() { FDT_Name = "KVKK", FDT_Value = req.kvkk.ToString() });
                formDatas.Add(new FormData() { FDT_Name = "Aydınlatma Metni", FDT_Value = req.condition.ToString() });
                // The IP comes from the connection's remote address. It is an empty string when
                // there is no HttpContext or no address.
                formDatas.Add(new FormData() { FDT_Name = "Ip", FDT_Value = _httpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString() ?? "" });
                formDatas.AddRange(fileDatas);



                foreach (var item in formDatas)
                {
                    // Each item is copied into a new FormData with the form ID filled in. The
                    // results of AddFormData are not inspected, so the response reports success
                    // once the loop finishes.
                    _formDataService.AddFormData(new FormData()
                    {
                        FDT_FormID = resultAdd.Data.FRM_ID,
                        FDT_Name = item.FDT_Name,
                        FDT_Value = item.FDT_Value
                    });

                }

                res.success = true;
                res.message = "Form başarıyla gönderildi.";

                return res;

            }
            catch (Exception)
            {
                throw;
            }

        }
    }
}
