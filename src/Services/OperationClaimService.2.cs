/*
 * Adds and lists operation claims through the claims repository and maps the repository's results
 * onto ServiceResult. No exceptions are caught, so repository errors reach the caller.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Services
{
    public class OperationClaimService : IOperationClaimService
    {
        private readonly IOperationClaimsRepository _operationClaimsRepository;

        public OperationClaimService(IOperationClaimsRepository operationClaimsRepository)
        {
            _operationClaimsRepository = operationClaimsRepository;
        }

        /// <summary>
        /// A null return from the repository counts as failure with a fixed message, and any
        /// non-null value is returned as Data.
        /// </summary>
        public ServiceResult<OperationClaim> Add(OperationClaim claim)
        {
            var result = _operationClaimsRepository.Add(claim);
            if (result != null)
            {
                return new ServiceResult<OperationClaim>
                {
                    Data = result,
                    Success = true
                };
            }
            return new ServiceResult<OperationClaim>
            {
                Success = false,
                Message = "Failed to add operation claim."
            };
        }

        /// <summary>
        /// An empty table is reported as a failure with Data left unset, not as a success with an
        /// empty list.
        /// </summary>
        public ServiceResult<List<OperationClaim>> GetList()
        {
            var result = _operationClaimsRepository.GetList(null).ToList();
            if (result.Any())
            {
                return new ServiceResult<List<OperationClaim>>
                {
                    Data = result,
                    Success = true
                };
            }
            return new ServiceResult<List<OperationClaim>>
            {
                Success = false,
                Message = "No operation claims found."
            };
        }
    }
}
