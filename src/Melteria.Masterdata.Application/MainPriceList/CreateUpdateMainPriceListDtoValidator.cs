/*
 * Checks that a main price list create or update request has a non-empty Code and Name. Each
 * failure carries a message looked up under one shared error key, with the field and entity names
 * as format arguments.
 */
using FluentValidation;
using Melteria.Masterdata.Localization;
using Microsoft.Extensions.Localization;

namespace Melteria.Masterdata.MainPriceList;

public sealed class CreateUpdateMainPriceListDtoValidator : AbstractValidator<CreateUpdateMainPriceListDto>
{
    public CreateUpdateMainPriceListDtoValidator(IStringLocalizer<MasterdataResource> localizer)
    {
        RuleFor(c => c.Code).NotEmpty()
            .WithMessage(localizer["ErrorCode:Masterdata:412", "Code", "MainPriceList"])
            .WithName("Code");
        
        RuleFor(c => c.Name).NotEmpty()
            .WithMessage(localizer["ErrorCode:Masterdata:412", "Name", "MainPriceList"])
            .WithName("Name");

        RuleFor(c => c.Name).NotEmpty()
            .WithMessage(localizer["ErrorCode:Masterdata:412", "Name", "MainPriceList"])
            .WithName("Name");
    }
}
