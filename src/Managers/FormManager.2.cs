/*
 * Stores a contact-form submission. Attached files are checked first, and the whole request is
 * rejected if there are more than five or if any name is blocked. Accepted files are then saved
 * under the configured directory with random names. Next, a form header row is added, and each
 * field and file is written as its own FormData row linked to the new form id. The TCKN value is
 * encrypted before it is stored, while the other fields are stored as given.
 */
using AutoMapper;
using Dashboard.Backend.BLL.DTO.Request.Form;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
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
        /// Files are written to disk before the form row is inserted. Any exception is rethrown to
        /// the caller.
        /// </summary>
        public async Task<GenericResponse<object>> AddContactFormAsync(ContactFormRequest req, List<IFormFile> files, string lang)
        {
            var res = new GenericResponse<object>();

            try
            {
                // req.name must not be null here, because Trim is called on it. lastName joins
                // every word except the last, so "Ali Veli Can" gives "Ali Veli" and a single word
                // gives an empty string.
                var nameParts = req.name.Trim().Split(' ').ToList();
                string lastName = nameParts.Count > 1 ? string.Join(" ", nameParts.Take(nameParts.Count - 1)) : string.Empty;

                // The header uses a fixed title, type 1, status 0 and the server's local time.
                Form newForm = new Form
                {
                    FRM_Title = "İletişim Formu",
                    FRM_Date = DateTime.Now,
                    FRM_Type = 1,
                    FRM_Status = 0
                };
                var formDatas = new List<FormData>();
                var fileDatas = new List<FormData>();

                // Maksimum dosya sayısı (ör. 5'e kadar dosya izni)
                if (files.Count > 5 || files.Any(f => SafePathHelper.IsBlockedServerFile(f.FileName)))
                {
                    res.success = false;
                    res.message = "FileUploadError.";
                    return res;
                }

                // Dosya yükleme kontrolü ve kaydetme
                if (files.Count > 0 && files.Count < 6)
                {
                    var uploadPath = _configuration["GeneralSettings:formFilePath"];
                    // The directory is created the first time it is needed.
                    if (!Directory.Exists(uploadPath))
                    {
                        Directory.CreateDirectory(uploadPath);
                    }

                    // Dosyaları kaydet
                    int formFIleIndex = 0;
                    foreach (var file in files)
                    {
                        // Only the original extension is kept. "cv.pdf" is stored as a new GUID
                        // followed by ".pdf", and the original file name is not recorded.
                        var filename = Guid.NewGuid().ToString() + Path.GetExtension(file.FileName);  

                        var filePath = Path.Combine(uploadPath, filename);

                        using (var stream = new FileStream(filePath,FileMode.Create))
                        {
                            await file.CopyToAsync(stream);
                        }

                        // The index starts at 1, so the rows are named File-1, File-2 and so on.
                        // Each row's value is the stored file name.
                        formFIleIndex++;
                        var fileData = new FormData
                        {
                            FDT_Name = $"File-{formFIleIndex}",
                            FDT_Value = filename,
                        };
                        fileDatas.Add(fileData);
                    }
                }

                //Form ekle
                var rForm = await _formService.Add(newForm);
                formDatas.Add(new FormData { FDT_Name = "Name", FDT_Value = !string.IsNullOrEmpty(req.name) ? req.name : "" });
                formDatas.Add(new FormData { FDT_Name = "Phone", FDT_Value = !string.IsNullOrEmpty(req.phone) ? req.phone : "" });
                formDatas.Add(new FormData { FDT_Name = "Email", FDT_Value = !string.IsNullOrEmpty(req.email) ? req.email : "" });
                // The TCKN is encrypted with the configuration before storage. An empty value is
                // stored as an empty string.
                formDatas.Add(new FormData { FDT_Name = "TCKN", FDT_Value = !string.IsNullOrEmpty(req.tckn) ? GenericHelper.Encrypt(req.tckn, _configuration) : "" });
                formDatas.Add(new FormData { FDT_Name = "Message", FDT_Value = !string.IsNullOrEmpty(req.message) ? req.message : "" });
                formDatas.Add(new FormData { FDT_Name = "Subject", FDT_Value = req.subject });
                formDatas.Add(new FormData { FDT_Name = "Purpose", FDT_Value = req.purpose });
                formDatas.Add(new FormData { FDT_Name = "Subscription", FDT_Value = !string.IsNullOrEmpty(req.newsletter.ToString()) ? req.newsletter.ToString() : "" });
                formDatas.Add(new FormData { FDT_Name = "KVKK", FDT_Value = req.kvkk.ToString() });
                formDatas.Add(new FormData { FDT_Name = "Aydınlatma Metni", FDT_Value = req.condition.ToString() });
                // The client IP comes from the connection's remote address, or an empty string
                // when there is none.
                formDatas.Add(new FormData { FDT_Name = "Ip", FDT_Value = _httpContextAccessor.HttpContext.Connection.RemoteIpAddress?.ToString() ?? "" });
                // The file rows go after the field rows, so they are saved last.
                formDatas.AddRange(fileDatas);

                foreach (var item in formDatas)
                {
                    // Each row is copied into a new FormData carrying the id of the inserted form,
                    // with one AddFormData call per row.
                    _formDataService.AddFormData(new FormData { FDT_FormID = rForm.Data.FRM_ID, FDT_Name = item.FDT_Name, FDT_Value = item.FDT_Value });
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
