/*
 * Validates the withdrawal form by rejecting a model whose CustomOrderNumber or PhoneOrEmail is
 * empty, with error messages read from localization resources.
 */
using FluentValidation;
using MelveVo.Plugin.Misc.GuestOrderWithdrawal.Models;
using Nop.Services.Localization;
using Nop.Web.Framework.Validators;

namespace MelveVo.Plugin.Misc.GuestOrderWithdrawal.Validator
{
    public class OrderWithdrawalValidator : BaseNopValidator<OrderWithdrawalModel>
    {
        public OrderWithdrawalValidator(ILocalizationService localizationService)
        {
            // NotEmpty fails on null, empty or whitespace-only strings, so each field needs
            // visible text.
            RuleFor(x => x.CustomOrderNumber).NotEmpty().WithMessageAwait(localizationService.GetResourceAsync("GuestOrderWithdrawal.EmptyOrderNumber"));
            RuleFor(x => x.PhoneOrEmail).NotEmpty().WithMessageAwait(localizationService.GetResourceAsync("GuestOrderWithdrawal.EmptyPhoneOrEmail"));
        }


    }
}
