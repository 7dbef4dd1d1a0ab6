using System;
using SYRIVO.Helper.Common;
using Xunit;

namespace SYRIVO.Tests.Helper
{
    public class EnumUtilityTests
    {
        [Fact]
        public void ConvertToEnum_UnknownValue_Throws()
        {
            Assert.Equal(DayOfWeek.Monday, EnumUtility.ConvertToEnum<DayOfWeek>("Monday"));
            var error = Assert.Throws<ArgumentException>(() => EnumUtility.ConvertToEnum<DayOfWeek>("Someday"));
            Assert.Contains("Someday", error.Message);
        }
    }
}
