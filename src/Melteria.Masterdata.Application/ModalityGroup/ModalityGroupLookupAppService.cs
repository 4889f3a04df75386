/*
 * Returns every modality group as an id/text pair for a select list, querying through the group
 * manager and wrapping the list in a success result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FluentResults;
using Melteria.Masterdata.ModalityGroup;
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Microsoft.EntityFrameworkCore;

namespace Melteria.Masterdata.ModalityGroup
{
    public class ModalityGroupLookupAppService : ApplicationService, IModalityGroupLookupAppService
    {
        /// <summary>
        /// Resolved through ABP's LazyServiceProvider when accessed, not injected by the
        /// constructor.
        /// </summary>
        private ModalityGroupManager _modalityGroupManager =>
            LazyServiceProvider.LazyGetRequiredService<ModalityGroupManager>();

        public async Task<ResultDto<List<SelectTwoDto<Guid>>>> GetModalityGroupsSelectTwoListAsync()
        {
            var queryableResult = await _modalityGroupManager.GetQueryableAsync();
            var queryable = queryableResult.Value;

            // Only Id and Name are projected, with no filter or ordering; when there are no
            // groups, the empty list is still returned as success.
            var dto = await queryable
                .Select(c => new SelectTwoDto<Guid>(c.Id)
                {
                    Text = c.Name
                }).ToListAsync();

            return Result.Ok(dto).ToResultDto();
        }
    }
}
