/*
 * Tests of the reflection helpers on a small class hierarchy. They cover creating instances
 * through private and public constructors, reading and writing fields and properties by name,
 * calling instance, static and generic methods, and copying properties. Missing or read-only
 * members must be reported. One test builds many argument-type combinations whose 32-bit keys
 * match those of missing method names, to show that each lookup still binds its own method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SYRIVO.Helper.Common;
using SYRIVO.Helper.Reflection;
using Xunit;

namespace SYRIVO.Tests.Helper
{
    public class ReflectionTests
    {
        /// <summary>
        /// The private field is declared on the base class, so lookups by name through a Muster
        /// instance must search base types too.
        /// </summary>
        public class Basis { private int _zaehler = 1; public string Name { get; set; } }

        public class Muster : Basis
        {
            /// <summary>
            /// The private parameterless constructor is what CreateInstance&lt;Muster&gt;() without
            /// arguments has to reach.
            /// </summary>
            private Muster() { }
            public Muster(string name) { Name = name; }
            /// <summary>
            /// A getter-only auto property has no setter, so TrySetPropertyValue on it must fail.
            /// </summary>
            public int Nur { get; } = 3;
            public int Addiere(int wert) => this.GetFieldValue<int>("_zaehler") + wert;
            public static string Statisch() => "statisch";
            /// <summary>
            /// The two Gib overloads differ only in how many type parameters they take, so
            /// InvokeGenericStatic picks one by the number of types passed.
            /// </summary>
            public static T Gib<T>(T wert) => wert;
            public static string Gib<T, U>(T wert, U zweiter) => wert + "/" + zweiter;
            /// <summary>
            /// A write-only property and an indexer put members without a getter, or with index
            /// parameters, in the way of property lookups.
            /// </summary>
            public int NurSchreiben { set { } }
            public int this[int index] { get => index; set { } }
            /// <summary>
            /// Three object parameters accept any argument types, including the array triples of
            /// the collision test.
            /// </summary>
            public int Zaehle(object a, object b, object c) => 3;
        }

        [Fact]
        public void Reflection_CreatesReadsWritesInvokesAndCopies()
        {
            var muster = typeof(Muster).CreateInstance<Muster>(new object[] { "a" });
            Assert.NotNull(ReflectionUtility.CreateInstance<Muster>());
            muster.SetFieldValue("_zaehler", 5);
            muster.SetPropertyValue("Name", "b");
            Assert.Equal("b", muster.GetPropertyValue<string>("Name"));
            // _zaehler was set to 5, so Addiere(2) returns 5 + 2 = 7.
            Assert.Equal(7, muster.Invoke<int>("Addiere", new object[] { 2 }));
            Assert.Equal(4, typeof(Muster).InvokeGenericStatic<int>("Gib", typeof(int), new object[] { 4 }));
            Assert.Equal("Name", muster.GetPropertyName(m => m.Name));
            Assert.Equal("Nur", muster.GetPropertyName(m => m.Nur));

            // CopyProperties writes the source's values onto the target and returns it, so "b"
            // replaces "z".
            var kopie = muster.CopyProperties(new Muster("z"));
            Assert.Equal("b", kopie.Name);

            Assert.Equal("4/x", typeof(Muster).InvokeGenericStatic<string>("Gib", typeof(int), typeof(string), new object[] { 4, "x" }));
            // With a null argument there is no type to match, yet the string constructor must
            // still be chosen and leave Name null.
            Assert.Null(typeof(Muster).CreateInstance<Muster>(new object[] { null }).Name);
            Assert.Null(typeof(Muster).InvokeGenericStatic<string>("Gib", typeof(string), new object[] { null }));
            Assert.True(typeof(Muster).TryCreateInstance(out object erzeugt, new object[] { "c" }));
        }

        [Fact]
        public void Reflection_LookupsWhoseFormerHashKeysCollide_KeepTheirOwnMethod()
        {
            // The method cache was keyed by a 32-bit hash of type, name, parameter types and flags:
            // look for a missing method name whose key equalled that of a call of Zaehle.
            var werte = Enumerable.Range(1, 32).SelectMany(rang => new[] { Array.CreateInstance(typeof(int), new int[rang]), Array.CreateInstance(typeof(string), new int[rang]) }).ToArray();
            // Builds the 32-bit key by feeding the type's hash, the name, each parameter type's
            // hash and the binding flags into Hash, then mixing the result with Avalanche.
            Func<string, Type[], int> schluessel = (name, typen) =>
            {
                uint hash = 0;
                CommonUtility.Hash(ref hash, typeof(Muster).GetHashCode());
                CommonUtility.Hash(ref hash, name);
                foreach (var typ in typen) CommonUtility.Hash(ref hash, typ.GetHashCode());
                CommonUtility.Hash(ref hash, (BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetHashCode());
                return CommonUtility.Avalanche(hash);
            };
            var aufrufe = new Dictionary<int, object[]>();
            // Each key maps to one argument triple; triples with equal keys overwrite earlier
            // ones.
            foreach (var a in werte) foreach (var b in werte) foreach (var c in werte) aufrufe[schluessel("Zaehle", new[] { a.GetType(), b.GetType(), c.GetType() })] = new object[] { a, b, c };
            // Tries Fehlt0, Fehlt1 and so on until a name with no parameters hits a stored key.
            // With about 262144 keys out of 2³² values, the expected count is around 2³² / 262144
            // = 16384 tries.
            var fehlt = Enumerable.Range(0, int.MaxValue).Select(i => "Fehlt" + i).First(name => aufrufe.ContainsKey(schluessel(name, new Type[0])));

            var muster = new Muster("a");
            // The name with the matching key must still be reported as missing, and Zaehle must
            // still return 3 with the triple that shares that key.
            Assert.False(muster.TryInvoke(fehlt));
            Assert.Equal(3, muster.Invoke<int>("Zaehle", aufrufe[schluessel(fehlt, new Type[0])]));
        }

        [Fact]
        public void Reflection_MissingOrReadOnlyMembers_AreReported()
        {
            var muster = new Muster("a");
            Assert.Throws<MissingFieldException>(() => muster.GetFieldValue<int>("_fehlt"));
            Assert.Throws<MissingMethodException>(() => muster.Invoke("Fehlt"));
            // An int argument matches no constructor, and the helper is expected to report this as
            // MissingFieldException.
            Assert.Throws<MissingFieldException>(() => typeof(Muster).CreateInstance(new object[] { 1 }));
            Assert.False(muster.TrySetPropertyValue("Nur", 4));
            // A missing property gives the type's default, 0, rather than throwing.
            Assert.Equal(0, muster.GetPropertyValueOrDefault<int>("Fehlt"));
            // A failed instance lookup must not hide the static method of the same name.
            Assert.False(muster.TryInvoke("Statisch"));
            Assert.Equal("statisch", typeof(Muster).InvokeStatic<string>("Statisch"));
        }
    }
}
