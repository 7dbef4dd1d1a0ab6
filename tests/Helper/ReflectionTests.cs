using System;
using SYRIVO.Helper.Reflection;
using Xunit;

namespace SYRIVO.Tests.Helper
{
    public class ReflectionTests
    {
        public class Basis { private int _zaehler = 1; public string Name { get; set; } }

        public class Muster : Basis
        {
            private Muster() { }
            public Muster(string name) { Name = name; }
            public int Nur { get; } = 3;
            public int Addiere(int wert) => this.GetFieldValue<int>("_zaehler") + wert;
            public static string Statisch() => "statisch";
            public static T Gib<T>(T wert) => wert;
        }

        [Fact]
        public void Reflection_CreatesReadsWritesInvokesAndCopies()
        {
            var muster = typeof(Muster).CreateInstance<Muster>(new object[] { "a" });
            Assert.NotNull(ReflectionUtility.CreateInstance<Muster>());
            muster.SetFieldValue("_zaehler", 5);
            muster.SetPropertyValue("Name", "b");
            Assert.Equal("b", muster.GetPropertyValue<string>("Name"));
            Assert.Equal(7, muster.Invoke<int>("Addiere", new object[] { 2 }));
            Assert.Equal(4, typeof(Muster).InvokeGenericStatic<int>("Gib", typeof(int), new object[] { 4 }));
            Assert.Equal("Name", muster.GetPropertyName(m => m.Name));
            Assert.Equal("Nur", muster.GetPropertyName(m => m.Nur));

            var kopie = muster.CopyProperties(new Muster("z"));
            Assert.Equal("b", kopie.Name);
        }

        [Fact]
        public void Reflection_MissingOrReadOnlyMembers_AreReported()
        {
            var muster = new Muster("a");
            Assert.Throws<MissingFieldException>(() => muster.GetFieldValue<int>("_fehlt"));
            Assert.Throws<MissingMethodException>(() => muster.Invoke("Fehlt"));
            Assert.Throws<MissingFieldException>(() => typeof(Muster).CreateInstance(new object[] { 1 }));
            Assert.False(muster.TrySetPropertyValue("Nur", 4));
            Assert.Equal(0, muster.GetPropertyValueOrDefault<int>("Fehlt"));
            // A failed instance lookup must not hide the static method of the same name.
            Assert.False(muster.TryInvoke("Statisch"));
            Assert.Equal("statisch", typeof(Muster).InvokeStatic<string>("Statisch"));
        }
    }
}
