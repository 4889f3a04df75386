/*
 * Manages provider master data: it creates, reads, updates, deletes, activates and lists
 * providers, along with their branch portal logins, responsible sales users, documents, additional
 * info and extra input fields. Each method loads or builds a ProviderEntity aggregate through
 * ProviderManager, maps it to a DTO and wraps the outcome in a FluentResults result converted to
 * ResultDto, though some failures throw UserFriendlyException instead. Unauthenticated callers
 * receive passwords replaced by the "********" placeholder. UpdateAsync turns that placeholder
 * back into the stored secret before saving, so a masked form can be sent back without overwriting
 * credentials. Create and update publish local events after changing additional info or documents.
 */
using FluentResults;
using Melteria.Masterdata.AdditionalInfo;
using Melteria.Masterdata.Args.Provider;
using Melteria.Masterdata.CoveragePlan;
using Melteria.Masterdata.CoveragePlanService;
using Melteria.Masterdata.Extensions;
using Melteria.Masterdata.LocalEventArgs;
using Melteria.Masterdata.LocalEventArgs.AdditionalInfo;
using Melteria.Masterdata.Localization;
using Melteria.Masterdata.PagedResultToSelectTwo;
using Melteria.Shared.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Authorization.Permissions;
using Volo.Abp.Data;
using Volo.Abp.EventBus.Local;

namespace Melteria.Masterdata.Provider
{
    /// <summary>
    /// Application service on top of MasterdataAppService, typed by ProviderGetListDto and
    /// ProviderDto; it passes the localizer to the base and overrides GetListAsync with its own
    /// filtering, sorting and paging.
    /// </summary>
    public class ProviderAppService : MasterdataAppService<ProviderGetListDto, ProviderDto>, IProviderAppService
    {
        /// <summary>
        /// The event bus and the managers come from LazyServiceProvider on each property read
        /// rather than from constructor injection, which is why the constructor takes only the
        /// localizer.
        /// </summary>
        private ILocalEventBus _localEventBus => LazyServiceProvider.LazyGetRequiredService<ILocalEventBus>();
        private ProviderManager _providerManager => LazyServiceProvider.LazyGetRequiredService<ProviderManager>();
        private CoveragePlanManager _coveragePlanManager => LazyServiceProvider.LazyGetRequiredService<CoveragePlanManager>();
        private CoveragePlanServiceManager _coveragePlanServiceManager => LazyServiceProvider.LazyGetRequiredService<CoveragePlanServiceManager>();

        /// <summary>
        /// A new array is built on every read of this override; the base class receives these three
        /// column names.
        /// </summary>
        protected override string[] ExcludedColumns => new[] { "Id", "ProviderCategory", "AdditionalInfo" };

        public ProviderAppService(IStringLocalizer<MasterdataResource> localizer) : base(localizer)
        {

        }



        /// <summary>
        /// Validates the phone number, creates the provider through ProviderManager, then attaches
        /// optional child collections to the returned aggregate in this order: branch portal data,
        /// responsible sales, additional info, documents, extra inputs. An invalid phone number
        /// returns a failed ResultDto, while a failed creation throws UserFriendlyException. A
        /// failed additional-info step returns early, so documents and extra inputs are then never
        /// attached. Every child uses provider.Value.Id as its parent key, so all of them must
        /// follow the manager call.
        /// </summary>
        public async Task<ResultDto<ProviderDto>> CreateAsync(CreateProviderDto input)
        {
            // The phone check runs before anything is built, so a rejected number creates no
            // entity and publishes no event.
            if (!await MobileNumberValidationAsync(input.PhoneNumber))
            {
            
                  return Result.Fail<ProviderDto>(Localizer["Provider:NotValidPhoneNumber"]).ToResultDto();
                
            }

            var provider = await _providerManager.CreateAsync(ProviderEntity.Create(ProviderMapper.ToCreateProviderArgs(input)));
            if (provider.IsFailed)
            {
 // Only the first error's text reaches the exception; any further errors in the result are not
 // reported.
 throw new UserFriendlyException(provider.Errors.FirstOrDefault().ToString());
            }


            // A null or empty list skips this block. Each branch becomes a new
            // ProviderBranchPortalDataEntity, and its generated Id is the parent key for that
            // branch's logins.
            if (input.BranchPortalData != null && input.BranchPortalData.Any())
            {
                var branchPortalData = input.BranchPortalData.Select(branchData =>
                {
                    var branchPortalDataEntity = ProviderBranchPortalDataEntity.Create(new CreateProviderBranchPortaLDataArgs
                    {
                        ProviderId = provider.Value.Id,
                        BranchId = branchData.BranchId,
                        BranchName = branchData.BranchName,
                    });

                    // branchData.PortalData must be non-null here; an empty list gives a branch
                    // with no logins.
                    var portalDatas = branchData.PortalData.Select(portalData =>
                    {
                        // On create the password is taken straight from the input, because there
                        // is no stored value for a placeholder to refer back to.
                        return BranchPortalDataValueObject.Create(new CreateBranchPortaLDataArgs
                        {
                            ProviderBranchPortalDataId = branchPortalDataEntity.Id,
                            UserName = portalData.UserName,
                            Password = portalData.Password
                        });

                    }).ToList();

                    branchPortalDataEntity.AddBranchPortalData(portalDatas);
                    return branchPortalDataEntity;

                }).ToList();

                provider.Value.AddProviderBranchPortalData(branchPortalData);
            }

            if (input.ResponsibleSales != null && input.ResponsibleSales.Any())
            {
                // Each entry becomes a value object made from the new provider's Id and the sales
                // user's id and full name.
                var responsibleSales = input.ResponsibleSales.Select(x =>
                    ProviderResponsibleSalesValueObject.Create(provider.Value.Id, x.UserId, x.UserFullName)).ToList();
                provider.Value.AddProviderResponsibleSales(responsibleSales);
            }

            // ProviderManager.AddAdditionalInfo decides whether the info is acceptable. The event
            // below is published only after that succeeds.
            if (input.AdditionalInfo != null && input.AdditionalInfo.Count > 0)
            {
                var additionalInfo = new ProviderAdditionalInfoArgs()
                {
                    ProviderId = provider.Value.Id,
                    ProviderCode = provider.Value.Code,
                    AdditionalInfo = input.AdditionalInfo.ToAdditionalInfo(),
                };

                var result = _providerManager.AddAdditionalInfo(provider.Value, additionalInfo);
                if (result.IsFailed)
                {
                    return Result.Fail<ProviderDto>(result.Errors).ToResultDto();
                }
                // The event carries the input's type id and value pairs as tuples. A null TenantId
                // is sent as Guid.Empty, and EntityType is passed as the literal "I".
                await _localEventBus.PublishAsync(new AdditionalInfoValueObjectAddedLocalEto
                {
                    TenantId = provider.Value.TenantId ?? Guid.Empty,
                    EntityId = provider.Value.Id,
                    EntityType = "I",
                    AdditionalInfo = input.AdditionalInfo.Select(x => (x.AdditionalInfoTypeId, x.AdditionalInfoValue)).ToList()
                });
                Logger.LogDebug("AdditionalInfoValueObjectAddedLocalEto Event Published");
            }

            if (input.Documents != null && input.Documents.Any())
            {
                // Each document value object keeps the input's text, description, required flag
                // and document, keyed by the provider Id.
                var documents = input.Documents.Select(x =>
                    ProviderDocumentValueObject.Create(provider.Value.Id, x.Text, x.Description, x.Required, x.Document)).ToList();
                provider.Value.AddProviderDocuments(documents);
            }

            if (input.ExtraInputs != null && input.ExtraInputs.Any())
            {
                // Each extra input becomes an entity carrying the provider's Id and name. Its
                // drop-down options are keyed by that entity's Id, so extraInput.DDLOptions must
                // be non-null.
                var extraInputs = input.ExtraInputs.Select(extraInput =>
                {
                    var extraInputEntity = ProviderExtraInputEntity.Create(new CreateProviderExtraInputArgs
                    {
                        ProviderId = provider.Value.Id,
                        ProviderName = provider.Value.Name,
                        FieldName = extraInput.FieldName,
                        FieldType = extraInput.FieldType
                    });

                    var ddlOptions = extraInput.DDLOptions.Select(ddlOption =>
                    {
                        return DDLInputOptionEntity.Create(new CreateDDLOptionArgs
                        {
                            ProviderExtraInputId = extraInputEntity.Id,
                            OptionId = ddlOption.OptionId,
                            OptionValue = ddlOption.OptionValue
                        });
                    }).ToList();
                    extraInputEntity.AddExtraInputDDLOptions(ddlOptions);
                    return extraInputEntity;
                }).ToList();

                provider.Value.AddProviderExtraInputs(extraInputs);
            }

            // ForCaller masks the passwords before the DTO leaves the service when the caller is
            // not signed in.
            return Result.Ok(ForCaller(provider.Value.ToProviderDto())).ToResultDto();
        }

        /// <summary>
        /// A lookup failure is returned as a failed ResultDto rather than thrown, unlike
        /// CreateAsync and UpdateAsync.
        /// </summary>
        public async Task<ResultDto<ProviderDto>> GetAsync(Guid id)
        {
            var provider = await _providerManager.GetAsync(id);
            if (provider.IsFailed)
            {
                return Result.Fail<ProviderDto>(provider.Errors).ToResultDto();
            }
            return Result.Ok(ForCaller(provider.Value.ToProviderDto())).ToResultDto();
        }



        /// <summary>
        /// The filter arguments come from the input, and the query is counted before sorting and
        /// paging so that TotalCount covers every match. For example, with 53 matches, SkipCount 20
        /// and MaxResultCount 10, items 21 to 30 are returned and TotalCount is 53. Each item
        /// passes through ForCaller for password masking.
        /// </summary>
        public override async Task<ResultDto<PagedResultDto<ProviderDto>>> GetListAsync(ProviderGetListDto input)
        {

            var entities = await _providerManager.CreateFilteredQuery(input.ToProviderCreateFilteredQueryArgs());
            var filteredQuery = entities.Value;




            // Get the total count before applying paging or sorting for pagination of the results.
            var totalCount = await AsyncExecuter.CountAsync(filteredQuery);

            // Apply sorting.
            filteredQuery = filteredQuery.ApplySorting(input.Sorting);

            // Use custom paging from QueryExtension class
            filteredQuery = filteredQuery.ApplyPaging(input.SkipCount, input.MaxResultCount);


            var providerList = await AsyncExecuter.ToListAsync(filteredQuery);


            return Result.Ok(new PagedResultDto<ProviderDto>
            {
                Items = providerList.Select(x => ForCaller(x.ToProviderDto())).ToList(),


                TotalCount = totalCount
            }).ToResultDto();

        }


        /// <summary>
        /// Matches providers whose trimmed name contains the trimmed term, ignoring case by
        /// lowering both sides. A null term becomes an empty string, and an empty term matches
        /// every name. ToList runs the query with no paging, so TotalCount is just the number of
        /// rows returned.
        /// </summary>
        public async Task<ResultDto<PagedResultSelectDto<SelectTwoDto<Guid>>>> GetProviderNamesForAutoCompleteAsync(string term)
        {
            var entities = await _providerManager.GetQueryableAsync();
            var filteredQuery = entities.Value;

               filteredQuery = filteredQuery.Where(
                    x => x.Name.Trim().ToLower().Contains((term ?? string.Empty).Trim().ToLower())
                    );

            var result = filteredQuery.Select(x=> new SelectTwoDto<Guid>(x.Id)
            {
                Text = x.Name
            }).ToList(); 

            return Result.Ok(new PagedResultSelectDto<SelectTwoDto<Guid>>()
            {
                Results = result,
                TotalCount = result.Count
            }).ToResultDto();



        }

        /// <summary>
        /// Works in three steps. It finds the coverage plan ids linked to the service, takes each
        /// plan's InsuranceProvider.InsuranceProviderId, and then selects the providers with those
        /// Ids. For example, if plans P1 and P2 both point to provider X, providerIds holds X
        /// twice, but X appears once in the result because the last query filters providers rather
        /// than joining plans.
        /// </summary>
        public async Task<ResultDto<PagedResultSelectDto<SelectTwoDto<Guid>>>> GetProviderNamesByServiceIdAsync(Guid serviceId)
        {
            var coveragePlanIdsResult = await _coveragePlanServiceManager.GetCoveragePlanIdsByServiceIdAsync(serviceId);

            var coveragePlanIds=coveragePlanIdsResult.Value;


            var coveragePlaneEntities = await _coveragePlanManager.GetQueryableAsync();
            // The in-memory coveragePlanIds list is used inside the query, so EF Core sends its
            // values as a set to match against plan Ids.
            var providerIds = await coveragePlaneEntities.Value.Where(x => coveragePlanIds.Contains(x.Id))
                .Select(x => x.InsuranceProvider.InsuranceProviderId)
                .ToListAsync();


            var providersEntities = await _providerManager.GetQueryableAsync();
            var filteredQuery = providersEntities.Value;


            // An empty providerIds list leaves the filter with nothing to match, so the response
            // is empty with TotalCount 0.
            filteredQuery = filteredQuery.Where(
                    x => providerIds.Contains(x.Id)
                    );

            var response = filteredQuery.Select(x => new SelectTwoDto<Guid>(x.Id)
            {
                Text = x.Name
            }).ToList();

            return Result.Ok(new PagedResultSelectDto<SelectTwoDto<Guid>>()
            {
                Results = response,
                TotalCount = response.Count
            }).ToResultDto();


        }

        /// <summary>
        /// Returns the editable DTO. When the caller is not signed in, it masks the DTO in place:
        /// PortalLoginPassword and every branch login password become the placeholder, while null
        /// or empty passwords stay as they are. UpdateAsync expects this placeholder back and
        /// replaces it with the stored value.
        /// </summary>
        public async Task<ResultDto<UpdateProviderDto>> GetProviderForUpdateAsync(Guid id)
        {
            var provider = await _providerManager.GetAsync(id);
            if (provider.IsFailed)
            {
                return Result.Fail<UpdateProviderDto>(provider.Errors).ToResultDto();
            }

            var updateDto = provider.Value.ToUpdateProviderDto();

            if (!CurrentUser.IsAuthenticated)
            {
                updateDto.PortalLoginPassword = Mask(updateDto.PortalLoginPassword);
                // Null BranchPortalData, or a branch with null PortalData, falls back to an empty
                // sequence, so the loop simply runs zero times.
                var portalDataList = updateDto.BranchPortalData?.SelectMany(b => b.PortalData ?? new()); if (portalDataList is null) portalDataList = Enumerable.Empty<CreateUpdatePortalDataDto>();
                foreach (var p in portalDataList)
                    p.Password = Mask(p.Password);
            }

            return Result.Ok(updateDto).ToResultDto();
        }

        /// <summary>
        /// Signed-in callers get the DTO unchanged. Everyone else gets a copy made with record
        /// 'with' expressions, so the source DTO is not altered. Branch lists and login lists are
        /// rebuilt with each password masked, and null lists stay null through '?.'. For example, a
        /// branch whose logins have passwords "abc" and "" comes back with "********" and "".
        /// </summary>
        private ProviderDto ForCaller(ProviderDto dto)
        {
            if (CurrentUser.IsAuthenticated) return dto;
            return dto with
            {
                PortalLoginPassword = Mask(dto.PortalLoginPassword),
                BranchPortalData = dto.BranchPortalData?.Select(b => b with
                {
                    PortalData = b.PortalData?.Select(p => p with { Password = Mask(p.Password) }).ToList()
                }).ToList()
            };
        }


        /// <summary>
        /// For each incoming branch, collects the stored logins of entity branches with the same
        /// BranchId. Each placeholder password is replaced by the stored password of the login with
        /// the same UserName. Returns false at the first placeholder with no matching stored login,
        /// for example when a user name was edited but the password still shows the placeholder.
        /// Otherwise it returns true, including when there are no branches. Any password equal to
        /// the placeholder counts as unchanged, and input is changed in place.
        /// </summary>
        private static bool RestoreMaskedBranchPasswords(UpdateProviderDto input, ProviderEntity entity)
        {
            foreach (var branch in input.BranchPortalData ?? new())
            {
                // entity.BranchPortalData is still the stored state at this point, because
                // UpdateAsync calls this before it rebuilds branch data from input.
                var storedPasswords = entity.BranchPortalData
                    .Where(b => b.BranchId == branch.BranchId)
                    .SelectMany(b => b.PortalData).ToList();

                foreach (var portalData in branch.PortalData ?? new())
                {
                    if (portalData.Password != "********") continue;   // genuine new value
                    var stored = storedPasswords.FirstOrDefault(x => x.UserName == portalData.UserName);
                    if (stored is null) return false;                  // no password to fall back to
                    portalData.Password = stored.Password;
                }
            }
            return true;
        }

        /// <summary>
        /// Null and empty values are returned unchanged so callers can still see that no password
        /// is set. Any other value becomes the same eight asterisks, so the output does not reveal
        /// the secret's length.
        /// </summary>
        private static string Mask(string secret) =>
         string.IsNullOrEmpty(secret) ? secret : "********";



        /// <summary>
        /// Runs in a fixed order. It checks the phone number, loads the entity (throwing on
        /// failure) and restores masked branch passwords. It then rebuilds branch data, responsible
        /// sales, documents and additional info from input, publishes events, merges extra inputs,
        /// restores the portal password placeholder, and finally applies scalar fields through
        /// ProviderManager.UpdateAsync. For each of those four collections, non-empty input goes to
        /// the matching Add… method, while null or empty input calls the matching Remove… method.
        /// </summary>
        public async Task<ResultDto<ProviderDto>> UpdateAsync(Guid id, UpdateProviderDto input)
        {
            if (!await MobileNumberValidationAsync(input.PhoneNumber))
            {

                return Result.Fail<ProviderDto>(Localizer["Provider:NotValidPhoneNumber"]).ToResultDto();

            }

            var entity = await _providerManager.GetAsync(id);

            if (entity.IsFailed)
            {
 throw new UserFriendlyException(entity.Errors.FirstOrDefault().ToString());
            }

            // This must run before the branch entities below are built, because they copy
            // portalData.Password; otherwise the placeholder would be saved as the password.
            if (!RestoreMaskedBranchPasswords(input, entity.Value))
                return Result.Fail<ProviderDto>(Localizer["Provider:InvalidPortalUserInfo"]).ToResultDto();

            if (input.BranchPortalData != null && input.BranchPortalData.Any())
            {
                // Branch data is rebuilt as new ProviderBranchPortalDataEntity instances from
                // input on each update, each with its own new Id as the parent key of its logins.
                var branchPortalData = input.BranchPortalData.Select(branchData =>
                {
                    var branchPortalDataEntity = ProviderBranchPortalDataEntity.Create(new CreateProviderBranchPortaLDataArgs
                    {
                        ProviderId = entity.Value.Id,
                        BranchId = branchData.BranchId,
                        BranchName = branchData.BranchName,
                    });

                    var portalDatas = branchData.PortalData.Select(portalData =>
                    {
                        return BranchPortalDataValueObject.Create(new CreateBranchPortaLDataArgs
                        {
                            ProviderBranchPortalDataId = branchPortalDataEntity.Id,
                            UserName = portalData.UserName,
                            Password = portalData.Password
                        });

                    }).ToList();

                    branchPortalDataEntity.AddBranchPortalData(portalDatas);
                    return branchPortalDataEntity;

                }).ToList();

                entity.Value.AddProviderBranchPortalData(branchPortalData);
            }
            else
            {
                // No branch data in the input clears the provider's stored branch portal data.
                entity.Value.RemoveProviderBranchPortalData();
            }


            if (input.ResponsibleSales != null && input.ResponsibleSales.Any())
            {
                var responsibleSales = input.ResponsibleSales.Select(x =>
                    ProviderResponsibleSalesValueObject.Create(entity.Value.Id, x.UserId, x.UserFullName)).ToList();
                entity.Value.AddProviderResponsibleSales(responsibleSales);
            }
            else
            {
                entity.Value.RemoveProviderResponsibleSales();
            }

            if (input.Documents != null && input.Documents.Any())
            {
                var documents = input.Documents.Select(x =>
                    ProviderDocumentValueObject.Create(entity.Value.Id, x.Text, x.Description, x.Required, x.Document)).ToList();
                entity.Value.AddProviderDocuments(documents);
            }
            else
            {
                entity.Value.RemoveProviderDocuments();
            }

            // Mirrors the create path but publishes an updated event. Empty input removes the info
            // and publishes a deleted event, so subscribers hear about the change either way.
            if (input.AdditionalInfo != null && input.AdditionalInfo.Count > 0)
            {
                var additionalInfo = new ProviderAdditionalInfoArgs()
                {
                    ProviderId = entity.Value.Id,
                    ProviderCode = entity.Value.Code,
                    AdditionalInfo = input.AdditionalInfo.ToAdditionalInfo(),
                };

                var result = _providerManager.AddAdditionalInfo(entity.Value, additionalInfo);
                if (result.IsFailed)
                {
                    return Result.Fail<ProviderDto>(result.Errors).ToResultDto();
                }
                await _localEventBus.PublishAsync(new AdditionalInfoValueObjectUpdatedLocalEto
                {
                    TenantId = entity.Value.TenantId ?? Guid.Empty,
                    EntityId = entity.Value.Id,
                    EntityType = "I",
                    AdditionalInfo = input.AdditionalInfo.Select(x => (x.AdditionalInfoTypeId, x.AdditionalInfoValue)).ToList()
                });
                Logger.LogDebug("AdditionalInfoValueObjectUpdatedLocalEto Event Published");
            }
            else
            {
                _providerManager.RemoveAdditionalInfo(entity.Value);
                await _localEventBus.PublishAsync(new AdditionalInfoValueObjectDeletedLocalEto
                {
                    TenantId = entity.Value.TenantId ?? Guid.Empty,
                    EntityId = entity.Value.Id
                });
                Logger.LogDebug("AdditionalInfoValueObjectDeletedLocalEto Event Published");
            }
            // Published on every successful pass through this point, whether or not documents
            // changed, and it carries the three suspend flags from input. With no documents,
            // Documents holds a single default ProviderDocumentLocalEto instead of an empty list.
            await _localEventBus.PublishAsync(new ProviderRequiredDocumentUpdatedLocalEto
            {
                TenantId = entity.Value.TenantId ?? Guid.Empty,
                ProviderId = entity.Value.Id,
                SuspendJobOrder = input.SuspendJobOrder,
                SuspendDeliveryProcess = input.SuspendDeliveryProcess,
                SuspendReportingProcess = input.SuspendReportingProcess,
                Documents = input.Documents != null && input.Documents.Count > 0
                ? input.Documents.Select(x => new ProviderDocumentLocalEto
                {
                    Text = x.Text,
                    Description = x.Description,
                    Required = x.Required,
                    Document = x.Document,
                }).ToList()
                : new List<ProviderDocumentLocalEto> { new() }
            });

            // Merges extra inputs by Id. An entry whose Id matches an existing input updates it.
            // An entry whose Id is not found on the entity is skipped, and an entry without an Id
            // is created with its options. When ExtraInputs is null or empty nothing is called, so
            // existing extra inputs are kept, unlike the collections above. Only the collected
            // list reaches AddProviderExtraInputs.
            if (input.ExtraInputs != null && input.ExtraInputs.Any())
            {
                var extraInputsList = new List<ProviderExtraInputEntity>();

                foreach (var extraInput in input.ExtraInputs)
                {
                    if (extraInput.Id.HasValue)
                    {
                        var existingExtraInput = entity.Value.ExtraInputs.FirstOrDefault(x => x.Id == extraInput.Id);
                        if (existingExtraInput != null)
                        {
                            // UpdateName receives input.Name, the provider name from the update
                            // DTO, which matches the ProviderName set on new extra inputs below.
                            existingExtraInput.UpdateName(input.Name);
                            // Hiding only goes one way here: IsHidden false in the input never
                            // unhides an existing input or option.
                            if (extraInput.IsHidden && !existingExtraInput.IsHidden)
                            {
                                existingExtraInput.Hide();
                            }
                            foreach (var ddlOption in extraInput.DDLOptions)
                            {
                                if (ddlOption.Id.HasValue)
                                {
                                    var existingDDLOption = existingExtraInput.DDLOptions.FirstOrDefault(x => x.Id == ddlOption.Id);
                                    if (existingDDLOption != null && ddlOption.IsHidden && !existingDDLOption.IsHidden)
                                    {
                                        existingDDLOption.Hide();
                                    }
                                }
                                else
                                {
                                    // An option without an Id is added to the existing input with
                                    // that input's Id as its parent key.
                                    var newDDLOption = DDLInputOptionEntity.Create(new CreateDDLOptionArgs
                                    {
                                        ProviderExtraInputId = existingExtraInput.Id,
                                        OptionId = ddlOption.OptionId,
                                        OptionValue = ddlOption.OptionValue
                                    });
                                    existingExtraInput.AddExtraInputDDLOptions(new() { newDDLOption });
                                }
                            }

                            extraInputsList.Add(existingExtraInput);
                        }
                    }
                    else
                    {
                        var newExtraInput = ProviderExtraInputEntity.Create(new CreateProviderExtraInputArgs
                        {
                            ProviderId = entity.Value.Id,
                            ProviderName = input.Name,
                            FieldName = extraInput.FieldName,
                            FieldType = extraInput.FieldType
                        });

                        var ddlOptions = extraInput.DDLOptions.Select(ddlOption =>
                        {
                            return DDLInputOptionEntity.Create(new CreateDDLOptionArgs
                            {
                                ProviderExtraInputId = newExtraInput.Id,
                                OptionId = ddlOption.OptionId,
                                OptionValue = ddlOption.OptionValue
                            });
                        }).ToList();

                        newExtraInput.AddExtraInputDDLOptions(ddlOptions);
                        extraInputsList.Add(newExtraInput);
                    }
                }
                entity.Value.AddProviderExtraInputs(extraInputsList);
            }

            // Preserve the existing stored password if the client sent the masked
            // placeholder back (the DTO carries the real secret only to a signed-in caller).
            if (input.PortalLoginPassword == "********")
                input.PortalLoginPassword = entity.Value.PortalLoginPassword;

            // Scalar fields are applied last. By this point the local events above have already
            // been published, and a failure throws with the first error's text.
            var provider = await _providerManager.UpdateAsync(entity.Value, input.ToUpdateProviderArgs());

            if (provider.IsFailed)
            {
 throw new UserFriendlyException(provider.Errors.FirstOrDefault().ToString());
            }



            return Result.Ok(ForCaller(provider.Value.ToProviderDto())).ToResultDto();
        }
        /// <summary>
        /// Loads the provider and passes the entity to ProviderManager.DeleteAsync; nothing is
        /// returned to the caller.
        /// </summary>
        public async Task DeleteAsync(Guid id)
        {
            var result = await _providerManager.GetAsync(id);
            var entity = result.Value;

            await _providerManager.DeleteAsync(entity);
        }

        /// <summary>
        /// Both a failed lookup and a failed activation come back as a failed ResultDto. On success
        /// the updated provider is masked through ForCaller.
        /// </summary>
        public async Task<ResultDto<ProviderDto>> ActivateProviderAsync(Guid id)
        {
            var provider = await _providerManager.GetAsync(id);

            if (provider.IsFailed)
            {
                return Result.Fail<ProviderDto>(provider.Errors).ToResultDto();
            }

            var updatedProvider = await _providerManager.ActivateProvider(provider.Value);
            if (updatedProvider.IsFailed)
            {
                return Result.Fail<ProviderDto>(updatedProvider.Errors).ToResultDto();
            }

            return Result.Ok(ForCaller(updatedProvider.Value.ToProviderDto())).ToResultDto();
        }

        /// <summary>
        /// Same shape as ActivateProviderAsync, but calls DeactivateProvider.
        /// </summary>
        public async Task<ResultDto<ProviderDto>> DeactivateProviderAsync(Guid id)
        {
            var provider = await _providerManager.GetAsync(id);

            if (provider.IsFailed)
            {
                return Result.Fail<ProviderDto>(provider.Errors).ToResultDto();
            }

            var updatedProvider = await _providerManager.DeactivateProvider(provider.Value);
            if (updatedProvider.IsFailed)
            {
                return Result.Fail<ProviderDto>(updatedProvider.Errors).ToResultDto();
            }

            return Result.Ok(ForCaller(updatedProvider.Value.ToProviderDto())).ToResultDto();
        }

        /// <summary>
        /// Uses the same count-then-sort-then-page pattern as GetListAsync, over the provider's log
        /// entries. Log DTOs are mapped without ForCaller.
        /// </summary>
        public async Task<ResultDto<PagedResultDto<ProviderLogDto>>> GetProviderLogsListAsync(ProviderLogsGetListDto input)
        {

            var entities = await _providerManager.GetLogsListByProviderIdAsync(input.ProviderId);
            var filteredQuery = entities.Value;


            // Get the total count before applying paging or sorting for pagination of the results.
            var totalCount = await AsyncExecuter.CountAsync(filteredQuery);

            // Apply sorting.
            filteredQuery = filteredQuery.ApplySorting(input.Sorting);

            // Use custom paging from QueryExtension class
            filteredQuery = filteredQuery.ApplyPaging(input.SkipCount, input.MaxResultCount);


            var logsList = await AsyncExecuter.ToListAsync(filteredQuery);


            return Result.Ok(new PagedResultDto<ProviderLogDto>
            {
                Items = logsList.Select(x => x.ToProviderLogDto()).ToList(),


                TotalCount = totalCount
            }).ToResultDto();

        }

        /// <summary>
        /// Lists active providers. Inactive ones are included too when the caller holds the
        /// "Ris.UseProviderIfDisabled" permission or the provider has ShowInListIfNotActive set.
        /// For example, an inactive provider with ShowInListIfNotActive false appears only to
        /// permission holders.
        /// </summary>
        public async Task<ResultDto<List<SelectTwoDto<Guid>>>> GetProvidersSelectTwoListAsync()
        {
            var useproviderIfDisabled = false;

            // The permission is asked about only if it is defined; when the definition is missing,
            // the flag stays false and IsGrantedAsync is never called.
            var permissionDefinition = await LazyServiceProvider
                .LazyGetRequiredService<IPermissionDefinitionManager>()
                .GetOrNullAsync("Ris.UseProviderIfDisabled");
            if (permissionDefinition != null)
            {
                useproviderIfDisabled = await AuthorizationService.IsGrantedAsync("Ris.UseProviderIfDisabled");
            }

            var entities = await _providerManager.GetQueryableAsync();
            var filteredQuery = entities.Value;

            // useproviderIfDisabled is a captured local, so that part of the condition has the
            // same value for every row.
            filteredQuery = filteredQuery.Where(x => x.IsActive || useproviderIfDisabled == true || x.ShowInListIfNotActive);

            var providerList = await filteredQuery.Select(x => new SelectTwoDto<Guid>(x.Id)
            {
                Text = x.Name,
                SecondaryText = x.SecondaryLanguageName

            }).ToListAsync();

            return Result.Ok(providerList).ToResultDto();
        }
        public async Task<ResultDto<ProviderDocumentsDto>> GetDocumentsByProviderIdAsync(Guid id)
        {
            // Maps the manager's document result for the provider into ProviderDocumentsDto and
            // returns it as a success.
            var providerDocument = await _providerManager.GetDocumentByProviderIdAsync(id);
            return Result.Ok(providerDocument.Value.ToProviderDocumentsDto()).ToResultDto();
        }
        /// <summary>
        /// Returns an empty list, not a failure, when the provider has no extra inputs.
        /// </summary>
        public async Task<ResultDto<List<ProviderExtraInputDto>>> GetExtraInputsByProviderIdAsync(Guid id)
        {
            var extraInputs = new List<ProviderExtraInputDto>();
            var extraInputsArgs = await _providerManager.GetExtraInputsByProviderIdAsync(id);
            if (extraInputsArgs.Any())
            {
                extraInputs = extraInputsArgs.Select(x => x.ToProviderExtraInputsDto()).ToList();
            }

            return Result.Ok(extraInputs).ToResultDto();
        }
        /// <summary>
        /// Same as GetExtraInputsByProviderIdAsync, but gathers extra inputs for every id in the
        /// list in one manager call.
        /// </summary>
        public async Task<ResultDto<List<ProviderExtraInputDto>>> GetExtraInputsByProviderIdsAsync(List<Guid> ids)
        {
            var extraInputs = new List<ProviderExtraInputDto>();
            var extraInputsArgs = await _providerManager.GetExtraInputsByProviderIdsAsync(ids);
            if (extraInputsArgs.Any())
            {
                extraInputs = extraInputsArgs.Select(x => x.ToProviderExtraInputsDto()).ToList();
            }

            return Result.Ok(extraInputs).ToResultDto();
        }

        /// <summary>
        /// Returns the extra inputs of one provider as SelectTwo items, with the long extra input
        /// Id as the value and FieldName as the text. There is no IsHidden filter, so hidden inputs
        /// are included. An unknown provider id gives an empty list, returned directly rather than
        /// wrapped in ResultDto.
        /// </summary>
        public async Task<List<SelectTwoDto<long>>> GetProviderExtraInputsSelectTwoListByProviderIdAsync(Guid id)
        {
            var entities = await _providerManager.GetQueryableAsync();
            var filteredQuery = entities.Value;
            var extraInputs = await
            filteredQuery
                .Where(x => x.Id == id)
                .SelectMany(x => x.ExtraInputs)
                .Select(x => new SelectTwoDto<long>(x.Id)
                {
                    Text = x.FieldName,

                })
                .ToListAsync();
            return extraInputs;
        }

        /// <summary>
        /// Searches the extra inputs of all providers for the given extra input Id and returns its
        /// drop-down options, with OptionValue as the text. An unknown id gives an empty list.
        /// </summary>
        public async Task<List<SelectTwoDto<long>>> GetExtraInputDDLOptionsSelectTwoListByExtraInputIdAsync(long id)
        {
            var entities = await _providerManager.GetQueryableAsync();
            var filteredQuery = entities.Value;
            var extraInputs = await
            filteredQuery
                .SelectMany(x => x.ExtraInputs)
                .Where(x => x.Id == id)
                .SelectMany(x => x.DDLOptions)
                .Select(x => new SelectTwoDto<long>(x.Id)
                {
                    Text = x.OptionValue,

                })
                .ToListAsync();
            return extraInputs;


        }

        /// <summary>
        /// Reads the pattern from the "Masterdata.MobileNumberRegex" setting, and a blank or
        /// missing setting accepts every number. Otherwise IsMatch succeeds if the pattern is found
        /// anywhere in the number, unless the pattern itself has anchors. When a pattern is set, a
        /// null phoneNumber makes IsMatch throw ArgumentNullException. The Regex is rebuilt on each
        /// call.
        /// </summary>
        private async Task<bool> MobileNumberValidationAsync( string phoneNumber)
        {

            var mobileNumberValidationRegex = await SettingProvider.GetOrNullAsync("Masterdata.MobileNumberRegex");

            if (string.IsNullOrWhiteSpace(mobileNumberValidationRegex))
            {
                return true; 
            }

            var regex = new Regex(mobileNumberValidationRegex);


            return regex.IsMatch(phoneNumber);


        }

        /// <summary>
        /// Loads every active provider into memory, then picks the first one whose
        /// "ReferringPhysician" extra property is true. GetProperty runs on the loaded entities
        /// rather than in the database query, which is why the list is fetched first. No ordering
        /// is applied, so the choice among several matches follows the query's row order. Returns
        /// null when no provider matches.
        /// </summary>
        public async Task<SelectTwoDto<Guid>> GetReferringPhysicianProviderAsync()
        {
            var providerEntities = await _providerManager.GetQueryableAsync();
            var provider = (await providerEntities.Value.Where(x => x.IsActive).ToListAsync()).FirstOrDefault(x => x.GetProperty<bool>("ReferringPhysician"));

            return provider != null ? new SelectTwoDto<Guid>(provider.Id) { Text = provider.Name } : null;

        }
    }
}
