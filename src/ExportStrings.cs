/*
 * Holds the export dialog's user-facing strings as static fields. Each one is loaded once, on
 * first use of the class, from PaneFactoryFileToken.IncreaseReference with a fixed argument. The
 * fields are not readonly, so other code can reassign them at run time.
 */
namespace DraroTec.ManagementEndpoint.Module.EventLog
{
    /// <summary>
    /// Centralized localization hub
    /// </summary>
    internal sealed class ExportStrings
    {

        /// <summary>
        /// CloseText uses the same argument, 2695, as the Cancel button's designer text, so both
        /// resolve to the same string.
        /// </summary>
        internal static string StatusText = PaneFactoryFileToken.IncreaseReference(3430),
            ExportedToFormat = PaneFactoryFileToken.IncreaseReference(3562),
            SummaryFormat = PaneFactoryFileToken.IncreaseReference(3631),
            SaveDialogTitle = PaneFactoryFileToken.IncreaseReference(3913),
            ErrorCaptionFormat = PaneFactoryFileToken.IncreaseReference(3944),
            ErrorMessageFormat = PaneFactoryFileToken.IncreaseReference(4003),
            CancelText = PaneFactoryFileToken.IncreaseReference(4074),
            CloseText = PaneFactoryFileToken.IncreaseReference(2695),
            RetryText = PaneFactoryFileToken.IncreaseReference(4087),
            ExportingStatus = PaneFactoryFileToken.IncreaseReference(4098),
            SuccessStatus = PaneFactoryFileToken.IncreaseReference(4161),
            DefaultExtension = PaneFactoryFileToken.IncreaseReference(4234),
            FileFilter = PaneFactoryFileToken.IncreaseReference(4243),
            ExtraText = PaneFactoryFileToken.IncreaseReference(4304);
    }
}
