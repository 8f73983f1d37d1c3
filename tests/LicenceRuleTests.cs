/*
 * Checks two date helpers directly, without the HTTP back end. One is the years, months and days
 * that DateTimeSpan.CompareDates reports between two dates. The other is the "days#expiry" string
 * that AppConfigRepository.ValidateLicense builds from a start date and a pipe-separated key.
 */
using System;
using DORDANOR.Selridex.Repository.Repositories;
using DORDANOR.Selridex.Service.Utilities;
using Xunit;

namespace Selridex.Tests
{
    /// <summary>
    /// The date rules that the licence screens rest on (GET api/Configuration/GetLicenseSystem and
    /// BuildLicenseCompany).
    /// </summary>
    public class LicenceRuleTests
    {
        [Fact]
        public void ExpiryWithinThreeMonthsIsSeenAsUnderAYear()
        {
            // From 15 Nov 2024 to 31 Jan 2025: 15 Nov to 15 Jan is two whole months, then 16 days
            // to 31 Jan, and zero years.
            var span = DateTimeSpan.CompareDates(new DateTime(2025, 1, 31), new DateTime(2024, 11, 15));

            Assert.Equal(0, span.Years);
            Assert.Equal(2, span.Months);
            Assert.Equal(16, span.Days);
        }

        [Fact]
        public void ValidateLicenseGivesDaysLeftAndExpiry()
        {
            // The expiry is the key's third pipe field: 20240101 to 20240131 is 30 days, and the
            // expiry comes back as yyyy-MM-dd.
            Assert.Equal("30#2024-01-31", AppConfigRepository.ValidateLicense(null, "20240101", "x|KEY|20240131"));
            // A key with no third field gives null.
            Assert.Null(AppConfigRepository.ValidateLicense(null, "20240101", "x|KEY"));
        }
    }
}
