/*
 * Extension methods that pass string formatting and exception-detail rendering through to
 * CommonUtility, plus a check that two DateTime values fall on the same calendar day.
 */
using System;
using System.Xml.Serialization;
using System.Web;
using System.Web.UI;
using System.Security.Cryptography;
using SYRIVO.Helper.Common;

namespace SYRIVO.Helper.Common
{
	public static class CommonExtensions
	{
        public static string FormatString(
            this string format,
            params object[] args)
        {
            return CommonUtility.FormatString(format, args);
        }

        public static string GetExceptionDetails(this Exception exception)
        {
            return CommonUtility.GetExceptionDetails(exception);
        }

        public static bool IsSameDay(this DateTime datetime1, DateTime datetime2)
        {
            // Only the Year, Month and Day fields are compared, so time of day and Kind are
            // ignored: 23:59 local and 00:01 UTC on the same date count as the same day.
            return datetime1.Year == datetime2.Year &&
                   datetime1.Month == datetime2.Month &&
                   datetime1.Day == datetime2.Day;
        }
    }
}
