/*
 * Tests of enum and display-name helpers: parsing by member name or EnumMember value and
 * formatting back, lists that pair each value with its Display name, and property display names
 * taken from the attribute, a resource type or the member name, in that order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using SYRIVO.Helper.Common;
using SYRIVO.Helper.Common.ComponentModel;
using Xunit;

namespace SYRIVO.Tests.Helper
{
    public class EnumUtilityTests
    {
        // Declared out of value order on purpose: display names must stay with their own value.
        public enum Farbe { [EnumMember(Value = "r")] Rot = 1, [Display(Name = "Himmelblau")] Blau = 3, Gruen = 2 }

        /// <summary>
        /// The Display Name "Kunde" is looked up as a static property of this resource type, which
        /// supplies the text.
        /// </summary>
        public static class Texte { public static string Kunde => "Kunde aus Ressource"; }

        public class Auftrag
        {
            [Display(Name = "Nummer")] public int Id { get; set; }
            [Display(Name = "Kunde", ResourceType = typeof(Texte))] public string Kunde { get; set; }
            public string Notiz { get; set; }
        }

        [Fact]
        public void ConvertToEnum_ParsesNamesAndEnumMembers_AndRejectsWrongInput()
        {
            // "r" matches Rot's EnumMember value, while "Blau" matches the member name itself.
            Assert.Equal(Farbe.Rot, EnumUtility.ConvertToEnum<Farbe>("r"));
            Assert.Equal(Farbe.Blau, "Blau".ConvertToEnum<Farbe>());
            // An empty string gives null, unlike an unknown name such as "Lila", which throws.
            Assert.Null(EnumUtility.ConvertToEnum<Farbe>(""));
            Assert.Equal("r", EnumUtility.ConvertToEnumString(Farbe.Rot));
            // Blau has no EnumMember value, so its number 3 is written rather than its name; the
            // undefined value 4 also gives "4".
            Assert.Equal("3", EnumUtility.ConvertToEnumString(Farbe.Blau));
            Assert.Equal("4", EnumUtility.ConvertToEnumString((Farbe)4));

            var error = Assert.Throws<ArgumentException>(() => EnumUtility.ConvertToEnum<Farbe>("Lila"));
            Assert.Contains("Lila", error.Message);
            // A type argument that is not an enum is rejected, and the message names Int32.
            error = Assert.Throws<ArgumentException>(() => EnumUtility.ConvertToEnumOrDefault<int>("1"));
            Assert.Contains("Int32", error.Message);
        }

        [Fact]
        public void GetLocalizedValues_PairsEachValueWithItsDisplayName()
        {
            var expected = new Dictionary<Farbe, string> { { Farbe.Rot, "Rot" }, { Farbe.Blau, "Himmelblau" }, { Farbe.Gruen, "Gruen" } };
            Assert.Equal(expected, EnumUtility.GetLocalizedValues<Farbe>().ToDictionary(p => p.Key, p => p.Value));
            // The non-generic overload is compared as a sequence, so it must yield Rot, Blau,
            // Gruen in this order, and not in value order (Rot, Gruen, Blau).
            Assert.Equal(expected.ToList(), EnumUtility.GetLocalizedValues(typeof(Farbe)).Cast<KeyValuePair<Farbe, string>>());
            // The array lists values to leave out, so Blau is dropped.
            Assert.Equal(new List<Farbe> { Farbe.Rot, Farbe.Gruen }, EnumUtility.GetLocalizedValues(new[] { Farbe.Blau }).Select(p => p.Key).ToList());
        }

        [Fact]
        public void GetDisplayName_TakesAttributeThenResourceThenMemberName()
        {
            Auftrag auftrag = null;
            // The receiver is null: only its static type selects the property, so no instance is
            // needed.
            Assert.Equal("Nummer", auftrag.GetDisplayName(a => a.Id));
            Assert.Equal("Kunde aus Ressource", DisplayUtility.GetDisplayName<Auftrag>(a => a.Kunde));
            Assert.Equal("Notiz", DisplayUtility.GetDisplayName<Auftrag>(a => a.Notiz));
            // A null expression is rejected with ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => DisplayUtility.GetDisplayName<Auftrag>(null));
        }
    }
}
