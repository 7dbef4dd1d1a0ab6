/*
 * Checks the service's installer registration through its attribute and the order of its
 * installers, and the ProcessMailBox rules for writing and reading one mail at a time. Each test
 * gets a 1000-byte mailbox with a random name, and its file is deleted afterwards.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.ServiceProcess;
using SYRIVO.Setup.Helper.SharedMemory;
using SYRIVO.Setup.InstallationsDienst;
using Xunit;

namespace SYRIVO.Tests.InstallationService
{
    public class InstallerAndMailBoxTests : IDisposable
    {
        readonly ProcessMailBox box = new ProcessMailBox("Test" + Guid.NewGuid().ToString("N"), 1000);

        public void Dispose() => File.Delete(box.FileName);

        [Fact]
        public void ServiceInstaller_RegistersAutoStartLocalSystemService_UnderTheNameTheAdminStarts()
        {
            var installer = new InstallationServiceInstaller();

            // Installers[0] must be the ServiceInstaller and Installers[1] the process installer.
            // The order is part of what is checked.
            Assert.True(((RunInstallerAttribute)Attribute.GetCustomAttribute(typeof(InstallationServiceInstaller), typeof(RunInstallerAttribute))).RunInstaller);
            var service = Assert.IsType<ServiceInstaller>(installer.Installers[0]);
            Assert.Equal("RenvarexAutoUpdater", service.ServiceName);
            Assert.Equal(ServiceStartMode.Automatic, service.StartType);
            Assert.Equal(ServiceAccount.LocalSystem, Assert.IsType<ServiceProcessInstaller>(installer.Installers[1]).Account);
        }

        [Fact]
        public void TryWriteContent_FalseWhenTooLargeUnserializableFullOrUnwritable()
        {
            // 2000 characters exceed the 1000-byte box, and the test class itself does not
            // serialize. Neither write occupies the box, so "first" still fits, and "second" then
            // fails because the box already holds a mail. A box whose folder does not exist also
            // returns false rather than throwing.
            Assert.False(box.TryWriteContent(new MailObject(new string('x', 2000), "r", "f")));
            Assert.False(box.TryWriteContent(new MailObject(this, "r", "f")));
            Assert.True(box.TryWriteContent(new MailObject("first", "r", "f")));
            Assert.False(box.TryWriteContent(new MailObject("second", "r", "f")));
            Assert.False(new ProcessMailBox("x", Path.Combine(box.FileName + ".missing", "x.mailbox"), 1000).TryWriteContent(new MailObject("x", "r", "f")));

            // Reading takes the mail out of the box, so a second read finds it empty.
            Assert.True(box.TryReadContent(out var mail));
            Assert.Equal("first", mail.Obj);
            Assert.False(box.TryReadContent(out mail));
        }

        [Fact]
        public void TryReadContent_ThrowsAwayUnreadableMail()
        {
            // Writes arbitrary bytes over the box file. Reading them returns false and discards
            // them, which frees the box for the next write.
            File.WriteAllBytes(box.FileName, new byte[] { 10, 0, 0, 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 });

            Assert.False(box.TryReadContent(out var mail));
            Assert.True(box.TryWriteContent(new MailObject("next", "r", "f")));
            Assert.True(box.TryReadContent(out mail));
            Assert.Equal("next", mail.Obj);
        }
    }
}
