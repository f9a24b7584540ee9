using System;
using RenvaVex;
using Xunit;

namespace Obbenix.Tests.RenvaVex
{
    public class FrequencyResolverHelperTests
    {
        [Fact]
        public void FixedDateFallsBackToTheLastDayOfAShortMonth()
        {
            Assert.Equal(new DateTime(2023, 2, 28, 8, 30, 0), FrequencyResolverHelper.GetFixedDate(2023, 2, 31, 8, 30, 0));
            Assert.Equal(new DateTime(2024, 2, 29, 0, 0, 0), FrequencyResolverHelper.GetFixedDate(2024, 2, 30, 0, 0, 0));
            Assert.Equal(new DateTime(2024, 3, 15, 0, 0, 0), FrequencyResolverHelper.GetFixedDate(2024, 3, 15, 0, 0, 0));
        }
    }
}
