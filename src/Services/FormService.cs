/*
 * Wraps the form and form-data repositories so that every operation returns a ServiceResult
 * instead of throwing. Each method runs its repository call inside try/catch. On success it wraps
 * the value with Ok and a Messages constant; on any exception it returns Fail with the exception
 * text and Messages.Error. Add, Update and Delete are asynchronous, while GetById and both list
 * reads are synchronous. Deletion never removes a row: it marks the form inactive through an
 * update, and GetListWithFormData joins the two repositories in memory.
 */
using Dashboard.Backend.BLL.Constant;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dashboard.Backend.BLL.Services
{
    public class FormService : IFormService
    {
        private readonly IFormRepository _formRepository;
        private readonly IFormDataRepository _formDataRepository;

        public FormService(IFormRepository formRepository, IFormDataRepository formDataRepository)
        {
            _formRepository = formRepository;
            _formDataRepository = formDataRepository;
        }

        public async Task<ServiceResult<Form>> Add(Form form)
        {
            var res = new ServiceResult<Form>();
            try
            {
                var addedForm = await _formRepository.AddAsync(form);

                res = ServiceResult<Form>.Ok(addedForm, Messages.Added);
            }
            catch (Exception ex)
            {
                res = ServiceResult<Form>.Fail(ex.Message, Messages.Error);
            }
            return res;
        }

        public async Task<ServiceResult<Form>> Update(Form form)
        {
            var res = new ServiceResult<Form>();
            try
            {
                var updated = await _formRepository.UpdateAsync(form);

                res = ServiceResult<Form>.Ok(updated, Messages.Update);
            }
            catch (Exception ex)
            {
                res = ServiceResult<Form>.Fail(ex.Message, Messages.Error);
            }
            return res;
        }

        public async Task<ServiceResult<bool>> Delete(int formId)
        {
            var res = new ServiceResult<bool>();
            try
            {
                // The lookup and the later update go through the same repository, so an unknown id
                // yields a ContentNotFound failure with no write at all.
                var form = await _formRepository.GetAsync(t => t.FRM_ID == formId);

                if (form == null)
                {
                    return ServiceResult<bool>.Fail("Form bulunamadı", Messages.ContentNotFound);
                }

                // Soft delete: status 0 marks the form as deleted, while the row and its form data
                // stay in storage.
                form.FRM_Status = 0;
                await _formRepository.UpdateAsync(form);
                res = ServiceResult<bool>.Ok(true, Messages.Delete);
            }
            catch (Exception ex)
            {
                res = ServiceResult<bool>.Fail(ex.Message, Messages.Error);
            }
            return res;
        }

        public ServiceResult<Form> GetById(int formId)
        {
            var res = new ServiceResult<Form>();
            try
            {
                // Same not-found rule as Delete, but through the synchronous Get, so callers get
                // ContentNotFound rather than a null Data.
                var form = _formRepository.Get(x => x.FRM_ID == formId);

                if (form == null)
                {
                    return ServiceResult<Form>.Fail("Form bulunamadı", Messages.ContentNotFound);
                }

                res = ServiceResult<Form>.Ok(form, Messages.Success);
            }
            catch (Exception ex)
            {
                res = ServiceResult<Form>.Fail(ex.Message, Messages.Error);
            }

            return res;
        }

        public ServiceResult<List<Form>> GetList()
        {
            var res = new ServiceResult<List<Form>>();
            try
            {
                var forms = _formRepository.GetList().ToList();
                res = ServiceResult<List<Form>>.Ok(forms, Messages.Success);
            }
            catch (Exception ex)
            {
                res = ServiceResult<List<Form>>.Fail(ex.Message, Messages.Error);
            }
            return res;
        }

        public ServiceResult<List<Form>> GetListWithFormData()
        {
            var res = new ServiceResult<List<Form>>();
            try
            {
                // Forms are materialised with ToList so the ForEach below attaches children to the
                // same instances that are returned.
                var forms = _formRepository.GetList().ToList();
                var formDataList = _formDataRepository.GetList();

                forms.ForEach(x =>
                {
                    // Each form receives the data rows whose FDT_FormID equals its FRM_ID, so rows
                    // with FDT_FormID 4 land in FormDatas of form 4. FormDatas must already be a
                    // list; if it is null, the exception is caught and the whole call returns
                    // Fail.
                    x.FormDatas.AddRange(formDataList.Where(y => y.FDT_FormID == x.FRM_ID));
                });
                res = ServiceResult<List<Form>>.Ok(forms, Messages.Success);
            }
            catch (Exception ex)
            {
                res = ServiceResult<List<Form>>.Fail(ex.Message, Messages.Error);
            }
            return res;
        }
    }
}
