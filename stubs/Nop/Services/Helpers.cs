// Host stand-in: the date-time helper and the enum select lists, written from the parts' callers.
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace Nop.Services.Helpers
{
    public interface IDateTimeHelper
    {
        /// <summary>The time zone the admin's dates are entered in: the machine's.</summary>
        TimeZoneInfo CurrentTimeZone { get; }
        DateTime ConvertToUtcTime(DateTime dt, TimeZoneInfo sourceTimeZone);
        Task<TimeZoneInfo> GetCurrentTimeZoneAsync() => Task.FromResult(CurrentTimeZone);
        Task<DateTime> ConvertToUserTimeAsync(DateTime dt, DateTimeKind sourceDateTimeKind) =>
            Task.FromResult(TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(dt, sourceDateTimeKind), CurrentTimeZone));
        DateTime ConvertToUserTime(DateTime dt, DateTimeKind sourceDateTimeKind) => ConvertToUserTimeAsync(dt, sourceDateTimeKind).Result;
    }

    public class DateTimeHelper : IDateTimeHelper
    {
        public TimeZoneInfo CurrentTimeZone => TimeZoneInfo.Local;

        public DateTime ConvertToUtcTime(DateTime dt, TimeZoneInfo sourceTimeZone) =>
            dt.Kind == DateTimeKind.Utc ? dt : TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(dt, DateTimeKind.Unspecified), sourceTimeZone);
    }
}

namespace Nop.Services
{
    public static class EnumExtensions
    {
        /// <summary>The enum's values as a select list, their texts localized; the value is the number.</summary>
        public static SelectList ToSelectList<TEnum>(this TEnum enumObj, bool markCurrentAsSelected = true) where TEnum : struct, Enum
        {
            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
            var values = Enum.GetValues<TEnum>().Select(e => new { Id = Convert.ToInt32(e), Name = localizationService.GetLocalizedEnum(e) });
            return new SelectList(values, "Id", "Name", markCurrentAsSelected ? Convert.ToInt32(enumObj) : null);
        }

        /// <summary>The same list; values sharing a number are listed once.</summary>
        public static Task<SelectList> ToSelectListAsync<TEnum>(this TEnum enumObj, bool markCurrentAsSelected = true) where TEnum : struct, Enum
        {
            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
            var values = Enum.GetValues<TEnum>().DistinctBy(e => Convert.ToInt32(e)).Select(e => new { Id = Convert.ToInt32(e), Name = localizationService.GetLocalizedEnum(e) });
            return Task.FromResult(new SelectList(values, "Id", "Name", markCurrentAsSelected ? Convert.ToInt32(enumObj) : null));
        }
    }
}
