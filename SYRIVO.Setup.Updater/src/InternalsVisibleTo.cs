// The tray app resolves its hidden strings through this library's ResourceStrings.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("SYRIVO.Setup.Updater.TrayApp")]
