/*
 * Rejects a service price create or update request whose Price or Type is empty. NotEmpty also
 * fails on a type's default value, so a numeric Price of zero is rejected.
 */
using FluentValidation;
using Melteria.Masterdata.Localization;
using Microsoft.Extensions.Localization;

namespace Melteria.Masterdata.ServicePrice;

public sealed class CreateUpdateServicePriceDtoValidator : AbstractValidator<CreateUpdateServicePriceDto>
{
    public CreateUpdateServicePriceDtoValidator(IStringLocalizer<MasterdataResource> localizer)
    {
        RuleFor(c => c.Price)
            .NotEmpty().WithMessage(localizer["ErrorCode:Masterdata:412", "Price", "Service Price"])
            .WithName("Price");
        RuleFor(c => c.Type)
            .NotEmpty().WithMessage(localizer["ErrorCode:Masterdata:412", "Type", "Service Price"])
            .WithName("Type");
    }
}
