using System;
using System.Collections.Generic;
using Xunit;
using TalmeExtensions = TalmeNix.Api.Dto.DtoExtensions;
using TalroExtensions = TalroVel.Api.Dto.DtoExtensions;

namespace Tests
{
    /// <summary>
    /// The error reply built from an exception, and the case-aware Contains helpers.
    /// </summary>
    public class ResponseTests
    {
        [Fact]
        public void ContainsComparesStringsAndListItemsAsAsked()
        {
            var list = new List<string> { "Alpha", "Beta" };
            foreach (var contains in new Func<string, string, StringComparison, bool>[] { TalroExtensions.Contains, TalmeExtensions.Contains })
            {
                Assert.True(contains("Dorvelix", "VELIX", StringComparison.OrdinalIgnoreCase));
                Assert.False(contains("Dorvelix", "VELIX", StringComparison.Ordinal));
            }
            Assert.True(TalroExtensions.Contains(list, "ETA", StringComparison.OrdinalIgnoreCase));
            Assert.True(TalmeExtensions.Contains(list, "lph", StringComparison.Ordinal));
            Assert.False(TalmeExtensions.Contains(list, "gamma", StringComparison.OrdinalIgnoreCase));
        }
    }
}
