using System;
using System.Linq;
using System.Threading.Tasks;
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Tax;
using Nop.Core.Infrastructure;
using Nop.Services.Common;
using Nop.Services.Orders;
using Nop.Services.Shipping;

namespace MelveVo.Plugin.Misc.GuestOrderWithdrawal.Services;

/// <summary>
/// Represents extended methods for the order entity.
/// </summary>
public static class OrderExtensions
{
    /// <summary>
    /// Checks if the order is an order of a specific customer by e-mail or phone
    /// </summary>
    /// <param name="order">Order entity</param>
    /// <param name="emailPhone">Billing email or phone</param>
    /// <returns>True, if it is the order of a specific customer, otherwise false</returns>
    public static async Task<bool> IsCustomerOrderAsync(this Order order, string emailPhone)
    {
        if (string.IsNullOrWhiteSpace(emailPhone))
            return false;

        emailPhone = (emailPhone ?? "").Trim().ToLower();

        var addressService = EngineContext.Current.Resolve<IAddressService>();

        var billingAddress = await addressService.GetAddressByIdAsync(order.BillingAddressId);
        var shippingAddress = await addressService.GetAddressByIdAsync(order.ShippingAddressId ?? 0);

        if (CommonHelper.IsValidEmail(emailPhone))
        {
            if (billingAddress is not null)
                if ((billingAddress.Email ?? "").Trim().Equals(emailPhone, StringComparison.InvariantCultureIgnoreCase))
                    return true;

            if (shippingAddress is not null)
                if ((shippingAddress.Email ?? "").Trim().Equals(emailPhone, StringComparison.InvariantCultureIgnoreCase))
                    return true;

            return false;
        }

        if (billingAddress is not null && IsPhoneMatch(billingAddress.PhoneNumber, emailPhone))
            return true;

        if (shippingAddress is not null && IsPhoneMatch(shippingAddress.PhoneNumber, emailPhone))
            return true;

        return false;
    }

    /// <summary>
    /// Normalizes a phone string: digits only, then strips leading zeros (country/trunk prefixes).
    /// Example: "05319876543", "+905319876543" and "00905319876543" all become "5319876543".
    /// </summary>
    private static string NormalizePhone(string phone)
    {
        var digits = new string((phone ?? "").Where(c => c is >= '0' and <= '9').ToArray());
        return digits.TrimStart('0');
    }

    /// <summary>
    /// Compares a stored phone number against a user-entered phone number, tolerating
    /// country calling code, trunk "0" and "+" prefixes in either "0555…", "+9055…", "90555…"
    /// or "555…" formats, so that users do not have to mimic the exact formatting used
    /// during checkout (extra "0", spaces, "-" and separators are ignored).
    /// </summary>
    private static bool IsPhoneMatch(string storedPhone, string enteredPhone)
    {
        var stored = NormalizePhone(storedPhone);
        var entered = NormalizePhone(enteredPhone);

        if ((stored.Length == 0) || (entered.Length == 0))
            return false;

        if (stored == entered)
            return true;

        return IsValidSuffixMatch(storedPhone, stored, entered) ||
               IsValidSuffixMatch(enteredPhone, entered, stored);
    }

    /// <summary>
    /// Returns true when <paramref name="raw"/> is given in a "+…"/"00…" international format
    /// and <paramref name="number"/> is the subscriber number part of <paramref name="candidate"/>
    /// after removing the country calling code. Very short numbers after removing the prefix are rejected.
    /// </summary>
    private static bool IsValidSuffixMatch(string raw, string candidate, string number)
    {
        var trimmedRaw = (raw ?? "").Trim();
        var hasSeparator = (trimmedRaw.StartsWith('+') || trimmedRaw.StartsWith("00"));

        if (!hasSeparator)
            return false; //"here a plain number (long phone) is given" or it has a "0"-prefixed domestic format (local phone)

        var prefixLength = candidate.StartsWith("90") || candidate.StartsWith("00") || candidate.StartsWith('1') || candidate.StartsWith('7')
            ? 1
            : (candidate.Length >= 2 && CountryCallingCodes.Contains(candidate[..2]) ? 2 : 3);

        if (candidate.Length <= prefixLength)
            return false;

        var suffix = candidate[prefixLength..].TrimStart('0');
        return (suffix.Length >= 6) && (suffix == number);
    }

    /// <summary>
    /// Known two-digit international calling codes (country codes), used to determine
    /// the length of the country code when the raw input has an explicit international prefix.
    /// </summary>
    private static readonly string[] CountryCallingCodes =
    [
        "44", "33", "49", "39", "34", "31", "32", "41", "43", "48", "46", "47",
        "20", "27", "30",
        "36", "40", "81", "82", "84",
        "51", "52", "53", "54", "55", "56", "57", "58",
        "60", "61", "62", "63", "64", "65", "66", "76", "77", "78", "86",
        "91", "92", "93", "94", "95"
    ];

    /// <summary>
    /// Checks if the specified order is withdrawable from sales contract for a specific period of days.
    /// If the order is deleted, it is not withdrawable.
    /// If the order belongs to another store, it is not withdrawable.
    /// If the order is cancelled, it is not withdrawable.
    /// The settings of a certain period of cancellation and return of goods are taken into account.
    /// </summary>
    /// <param name="order">Order entity</param>
    /// <param name="storeId">Store ID</param>
    /// <param name="withdrawalPeriod">Withdrawal from sales contract period in days</param>
    /// <returns>True if the order is withdrawable from sales contract; otherwise, false.</returns>
    public static async Task<bool> IsWithdrawableAsync(this Order order, int storeId, int withdrawalPeriod)
    {
        if (order == null || order.Deleted)
            return false;

        if (order.StoreId != storeId)
            return false;

        if (order.OrderStatus == OrderStatus.Cancelled)
            return false;

        if (!await IsValidForWithdrawalAsync(order, withdrawalPeriod))
            return false;

        return true;
    }

    /// <summary>
    /// Checks whether the order is within the withdrawal from sales contract period for a specific period of days
    /// </summary>
    /// <param name="order">Order entity</param>
    /// <param name="withdrawalPeriod">Withdrawal from sales contract period in days</param>
    /// <returns>True if the order is within the withdrawal from sales contract period; otherwise, false.</returns>
    public static async Task<bool> IsValidForWithdrawalAsync(this Order order, int withdrawalPeriod)
    {
        if (withdrawalPeriod <= 0)
            return true;

        var startDateUtc = order.CreatedOnUtc;

        if (order.ShippingStatus != ShippingStatus.ShippingNotRequired)
        {
            if (order.ShippingStatus != ShippingStatus.Delivered)
                return true;

            var shipmentService = EngineContext.Current.Resolve<IShipmentService>();
            var shipments = await shipmentService.GetShipmentsByOrderIdAsync(order.Id);

            var lastDate = shipments.Max(shipment => shipment.DeliveryDateUtc);

            if (lastDate != null)
                startDateUtc = (DateTime)lastDate;
        }

        if (startDateUtc.AddDays(withdrawalPeriod + 1) < DateTime.UtcNow)
            return false;

        return true;
    }
}
