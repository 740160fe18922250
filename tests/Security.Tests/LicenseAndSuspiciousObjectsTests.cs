using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.LicenseManagemetModule;
using Xunit;
using SOModule = AlmeZo.CALLEDOR.Utilities.WebUtilities.SuspiciousObjectsModule.SuspiciousObjectsModule;

namespace Security.Tests
{
    /// <summary>014 LicenseManagementModule / TM_PR_Wrapper and 140 SuspiciousObjectsModule through their own classes.</summary>
    public class LicenseAndSuspiciousObjectsTests : StandInDatabaseTest
    {
        public LicenseAndSuspiciousObjectsTests() : base("licso-") { }

        /// <summary>014: the console's activation-code list; rows without a key are skipped.</summary>
        [Fact]
        public void AcListComesFromTheDatabase()
        {
            var module = new LicenseManagementModule(StartDatabase(@"{ ""procedures"": { ""sp_GetACListInfo"": { ""results"": [ { ""columns"":
                [""AC varchar(31)"", ""Products int"", ""Status int"", ""Type bit"", ""ExpiredDate datetime"", ""SeatCount int"", ""Note nvarchar(64)""],
                ""rows"": [[""AB-CD"", 2, 1, true, ""2030-01-01T00:00:00"", 50, null], ["""", 0, 1, false, ""2030-01-01T00:00:00"", 0, ""x""]] } ] } } }"));
            var list = new List<ACInfo>();
            module.GetACList(ref list, true, "U1", false);

            Assert.Single(list);
            Assert.Equal(("AB-CD", 50), (list[0].ACKey, list[0].SeatCount));
            Assert.Contains("sp_GetACListInfo @UserGuid='U1'", File.ReadAllText(Path.Combine(dir, "log.txt")));
        }

        /// <summary>014: activation goes through the product-registration library, whose stand-in refuses every code.</summary>
        [Fact]
        public void ActivationIsRefused()
        {
            var pr = new TM_PR_Wrapper();
            Assert.Equal(-536805344, pr.ActivateProduct("AP-XXXX-XXXX", "8.0", "1000", true));
            Assert.False(pr.isCalledorMainServiceAcCode("AP-XXXX-XXXX", false));
        }

        /// <summary>140: a product registers for suspicious-object lists under its lower-cased UUID.</summary>
        [Fact]
        public void ProductRegistersForSuspiciousObjects()
        {
            var module = new SOModule(StartDatabase(@"{ ""procedures"": { ""sp_Restful_RegisterProduct"": {} } }"));
            module.RegisterProduct("ABC-1", "Scanner", "host1", "7");
            Assert.Contains("sp_Restful_RegisterProduct @sClientUuid='abc-1'", File.ReadAllText(Path.Combine(dir, "log.txt")));
        }
    }
}
