/*
 * Checks RelayCommand and RelayCommand<T> from the aliased Special assembly: how they pass the
 * parameter to the execute and can-execute delegates, and how they reject a null execute delegate
 * or a wrongly typed parameter. It also checks that ServiceLocator resolves a single instance per
 * registration and that registering again replaces the mapping.
 */
extern alias Special;

using System;
using Special::SYRIVO.Helper.WPF;
using Special::SYRIVO.Helper.WPF.DialogService;
using Xunit;

namespace SYRIVO.Tests.Special
{
    public class WpfHelperTests
    {
        [Fact]
        public void RelayCommand_RunsExecuteWithTheParameter_AndAsksCanExecute()
        {
            object executed = null;
            // Without a can-execute delegate, CanExecute is true even for null.
            var always = new RelayCommand(p => executed = p);
            Assert.True(always.CanExecute(null));
            always.Execute("los");
            Assert.Equal("los", executed);

            var onlyYes = new RelayCommand(p => { }, p => "ja".Equals(p));
            Assert.True(onlyYes.CanExecute("ja"));
            Assert.False(onlyYes.CanExecute("nein"));

            Assert.Throws<ArgumentNullException>(() => new RelayCommand(null));
        }

        [Fact]
        public void RelayCommandOfT_PassesTypedParameter_AndRejectsOtherTypes()
        {
            string executed = null;
            var command = new RelayCommand<string>(s => executed = s, s => s.Length > 2);
            Assert.False(command.CanExecute("ab"));
            Assert.True(command.CanExecute("abc"));
            command.Execute("abc");
            Assert.Equal("abc", executed);
            // The typed command gets an int where it expects a string and throws
            // InvalidCastException.
            Assert.Throws<InvalidCastException>(() => command.Execute(42));
            Assert.Throws<ArgumentNullException>(() => new RelayCommand<string>(null, s => true));
        }

        public interface IClock { int Id { get; } }
        /// <summary>
        /// Id takes the next value of a static counter, so each new Clock has a different Id.
        /// </summary>
        public class Clock : IClock { static int _count; public int Id { get; } = ++_count; }
        public class OtherClock : IClock { public int Id { get { return -1; } } }
        public interface INeverRegistered { }

        [Fact]
        public void ServiceLocator_ResolvesOneInstancePerRegistration_AndThrowsForUnregistered()
        {
            ServiceLocator.RegisterSingleton<IClock, Clock>();
            IClock first = ServiceLocator.Resolve<IClock>();
            Assert.IsType<Clock>(first);
            Assert.Same(first, ServiceLocator.Resolve<IClock>());

            // Registering again for the same interface replaces the mapping, so the next resolve
            // gives OtherClock.
            ServiceLocator.RegisterSingleton<IClock, OtherClock>();
            Assert.IsType<OtherClock>(ServiceLocator.Resolve<IClock>());

            Assert.Throws<InvalidOperationException>(() => ServiceLocator.Resolve<INeverRegistered>());
        }
    }
}
