/*
 * Provides WPF value converters that turn wizard page, license-install, bucket-update and
 * message-type enums into styles, display strings and brushes, plus an enum-to-int helper used to
 * compare pages. Each Convert checks the exact runtime type of the value before switching on the
 * enum, and most also reject an unexpected target type. Display text comes from Global.GetString,
 * so it follows that lookup's resources. Some converters read the running application's first or
 * main window to reach ALUtilVM state and window resources, so their results depend on which
 * window and view model are current. Every ConvertBack throws, so these converters work only in
 * one-way bindings.
 */
using System;
using System.Text;
using System.Windows.Data;
using System.Windows;
using System.Windows.Media;

namespace TalbeRia
{
    public static class EnumExtensions
    {
        /// <summary>
        /// Boxes the enum and converts its underlying value, so ViewPage.X.ToInt() gives the same
        /// number that a page parameter string parses to. An underlying value outside the int range
        /// throws OverflowException.
        /// </summary>
        public static int ToInt(this Enum enumValue)
        {
            return Convert.ToInt32(enumValue);
        }
    }

    /// <summary>
    /// Chooses a menu item style by comparing the bound current page with the page number given as
    /// the ConverterParameter. A matching page gives resMenuSel, a page already in
    /// ALUtilVM.ColPagesVisited gives resMenuVisited, and any other page gives resMenuNotSel.
    /// </summary>
    public class CurPageToStyleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Throws instead of returning a value when the binding target is not a Style property.
            if (targetType != typeof(Style))
            {
                throw new InvalidOperationException("The target must be a Style");
            }

            string sParam = parameter as string;
            // A missing value or a non-string parameter yields null, which leaves the target style
            // unset. A parameter boxed as an int is also rejected here, because the check is for a
            // string.
            if (value == null || sParam == null)
            {
                return null;
            }

            // The type comparison is exact: boxed ViewPage values pass, while an int or another
            // enum holding the same number throws.
            if (value.GetType() != typeof(ViewPage))
            {
                throw new Exception("value passed in must be ViewPage");
            }

            // The parameter string must be a plain integer such as "2". Non-numeric text throws
            // FormatException, which is not caught.
            int iRefPageNo = System.Convert.ToInt32(parameter);
            int iCurPageNo = ((ViewPage)value).ToInt();
            // Example: parameter "2" with a current page whose underlying value is 2 selects the
            // item. With current page 3, the code falls through to the visited check.
            bool bSelected = iRefPageNo == iCurPageNo;

            string sResStyle = "resMenuNotSel";
            if (bSelected)
            {
                sResStyle = "resMenuSel";
            }
            else
            {
                // A selected page wins over a visited one. The visited lookup casts the reference
                // number back to ViewPage and runs only when the first open window's DataContext
                // is an ALUtilVM; otherwise the item stays resMenuNotSel.
                if (Application.Current != null && Application.Current.Windows != null && Application.Current.Windows.Count > 0 &&
                    Application.Current.Windows[0].DataContext != null &&
                    Application.Current.Windows[0].DataContext is ALUtilVM && (Application.Current.Windows[0].DataContext as ALUtilVM).ColPagesVisited.Contains((ViewPage)iRefPageNo))
                {
                    //already visited page
                    sResStyle = "resMenuVisited";
                }
            }

            Style curPageStyle = null;
            //this is so that WinUnitTest app doesn't crash this method
            if (Application.Current != null && Application.Current.Windows != null && Application.Current.Windows.Count > 0)
            {
                // TryFindResource searches the window's resource chain and the application
                // resources, and returns null instead of throwing when the key is missing. A
                // missing style therefore leaves the element unstyled.
                curPageStyle = Application.Current.Windows[0].TryFindResource(sResStyle) as Style;
            }
            
            return curPageStyle;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Throws on every call, so a binding that uses this converter must be one-way.
            throw new Exception("The method or operation is not implemented.");
        }
    }

    /// <summary>
    /// Produces the caption for the wizard's forward button from the current page. It consults
    /// ALUtilVM.IsLastPage only on the download page.
    /// </summary>
    public class CurPageToNextPageString : IValueConverter
    {
        enum NextState
        {
            Undefined,
            Next,
            Install,
            Finish
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            //converts the current page to the string for what pressing Next Page means ("Next", "Install", "Finish")

            if (value.GetType() != typeof(ViewPage))
            {
                throw new Exception("value passed in must be ViewPage");
            }

            ViewPage curViewPage = (ViewPage)value;
            // The view model comes from App.MainWindow rather than Windows[0]. vm stays null when
            // the application is not an App, or when it has no main window or data context.
            ALUtilVM vm = null;
            if (Application.Current != null && Application.Current is App &&
                (Application.Current as App).MainWindow != null &&
                (Application.Current as App).MainWindow.DataContext != null)
            {
                vm = (Application.Current as App).MainWindow.DataContext as ALUtilVM;
            }

            string sResult = string.Empty;
            NextState nextState = NextState.Undefined;

            // Pages without a case here leave the state Undefined, which the second switch turns
            // into an empty caption.
            switch (curViewPage)
            {
                case ViewPage.Welcome:
                case ViewPage.SelectServers:
                    nextState = NextState.Next;
                    break;
                case ViewPage.DownloadLicences:
                    nextState = NextState.Install;
                    // Without a view model, the download page shows Install; with one, it shows
                    // Finish when IsLastPage is true and Install otherwise.
                    if (vm != null)
                    {
                        nextState = vm.IsLastPage ? NextState.Finish : NextState.Install;
                    }
                    break;
                case ViewPage.InstallLicenses:
                    nextState = NextState.Finish;
                    break;
            }

            // Next and Install get a trailing " >" after the localized word, while Finish does
            // not. For example, the result is "Next >" versus "Finish" when the resources hold the
            // English words.
            switch (nextState)
            {
                case NextState.Next:
                    sResult = $"{Global.GetString("Next")} >";
                    break;
                case NextState.Install:
                    sResult = $"{Global.GetString("Install")} >";
                    break;
                case NextState.Finish:
                    sResult = $"{Global.GetString("Finish")}";
                    break;
            }

            return sResult;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }

    /// <summary>
    /// Maps a license install state to its localized status text. Any value that no case matches
    /// returns an empty string.
    /// </summary>
    public class BravilioLicInstallStateToStringConv : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(string))
            {
                throw new InvalidOperationException("The target must be string");
            }

            if (value.GetType() != typeof(BravilioLicInstallState))
            {
                throw new Exception("value passed in must be BravilioLicInstallState");
            }

            BravilioLicInstallState installState = (BravilioLicInstallState)value;

            string sResult = string.Empty;

            switch (installState)
            {
                case BravilioLicInstallState.NotStartedYet:
                    sResult = Global.GetString("NotStartedYet");
                    break;
                case BravilioLicInstallState.InstallingNow:
                    sResult = Global.GetString("InstallingNow");
                    break;
                // The resource key is written out here rather than derived from the enum member
                // name, so renaming the member does not change the key.
                case BravilioLicInstallState.NoUpatesNeeded:
                    sResult = Global.GetString("NoUpdatesNeeded");
                    break;
                case BravilioLicInstallState.ErrorOccurred:
                    sResult = Global.GetString("ErrorOccurred");
                    break;
                case BravilioLicInstallState.InstalledOK:
                    sResult = Global.GetString("InstalledOK");
                    break;
            }

            return sResult;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }

    /// <summary>
    /// Maps a bucket update state to localized status text. For the in-progress states, it can
    /// append a cycling run of dots, so repeated conversions look animated.
    /// </summary>
    public class BravilioBucketUpdateStateToStringConv : IValueConverter
    {
        /// <summary>
        /// The dot counter's bounds and position are static, so every instance and every binding
        /// using this converter share one counter and advance it together.
        /// </summary>
        private static int _maxAnimationDots = 5;
        private static int _minAnimationDots = 0;
        private static int _lastAnimationDots = 0;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(string))
            {
                throw new InvalidOperationException("The target must be string");
            }

            if (value.GetType() != typeof(BravilioBucketUpdateState))
            {
                throw new Exception("value passed in must be BravilioBucketUpdateState");
            }

            string sResult = string.Empty;

            bool bAddAnimation = false;

            BravilioBucketUpdateState bucketUpdateState = (BravilioBucketUpdateState)value;
            // Undefined, and any other unmatched value, gives an empty string with no dots.
            switch (bucketUpdateState)
            {
                // Validating, UpdatesPending and DownloadingUpdates are the only states that allow
                // the dot animation. UpdatesPending reuses the Validating text.
                case BravilioBucketUpdateState.Validating:
                    {
                        sResult = Global.GetString("BucketState_Validating");
                        bAddAnimation = true;
                        break;
                    }
                case BravilioBucketUpdateState.UpdatesPending:
                    {
                        sResult = Global.GetString("BucketState_Validating");
                        bAddAnimation = true;
                        break;
                    }
                case BravilioBucketUpdateState.DownloadingUpdates:
                    {
                        sResult = Global.GetString("BucketState_Downloading");
                        bAddAnimation = true;
                        break;
                    }
                case BravilioBucketUpdateState.ReadyToInstall:
                    {
                        sResult = Global.GetString("BucketState_Downloaded");
                        break;
                    }
                case BravilioBucketUpdateState.NoNewUpdates:
                    {
                        sResult = Global.GetString("BucketState_NoNewUpdates");
                        break;
                    }
                case BravilioBucketUpdateState.NotApplicable:
                    {
                        sResult = Global.GetString("BucketState_NotUpgradable");
                        break;
                    }
                case BravilioBucketUpdateState.Error:
                    {
                        sResult = Global.GetString("BucketState_Error");
                        break;
                    }
            }

            bool bAddAnimationOnFlag = false;
            try
            {
                // Dots are added only when ConverterParameter converts to true, for example the
                // string "True". A null parameter gives false, and an unconvertible one such as
                // "yes" throws inside the try and is treated as false.
                if (bAddAnimation && System.Convert.ToBoolean(parameter))
                {
                    bAddAnimationOnFlag = true;
                }
            }
            catch
            {
            }
            if (bAddAnimationOnFlag)
            {
                //let's add a running "..."
                sResult += GetNextAnimationString();
            }

            return sResult;
        }

        /// <summary>
        /// Advances the shared counter and returns that many dots. Starting from 0, successive
        /// calls return 1, 2, 3, 4 and 5 dots, then an empty string, and then wrap back to one dot.
        /// </summary>
        private static string GetNextAnimationString()
        {
            _lastAnimationDots = (_lastAnimationDots < _maxAnimationDots ? _lastAnimationDots + 1 : _minAnimationDots);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < _lastAnimationDots; i++)
            {
                sb.Append(".");
            }

            return sb.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }

    public class BravilioBucketUpdateStateToBrushConv : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(Brush))
            {
                throw new InvalidOperationException("The target must be Brush");
            }

            if (value.GetType() != typeof(BravilioBucketUpdateState))
            {
                throw new Exception("value passed in must be BravilioBucketUpdateState");
            }

            // Black is the fallback for any value that no case matches, including values added to
            // the enum later.
            Color color = Colors.Black;

            switch ((BravilioBucketUpdateState)value)
            {
                case BravilioBucketUpdateState.Undefined:
                    color = Colors.Gray;
                    break;
                case BravilioBucketUpdateState.Validating:
                    color = Colors.Gray;
                    break;
                case BravilioBucketUpdateState.NotApplicable:
                    color = Colors.Gray;
                    break;
                case BravilioBucketUpdateState.NoNewUpdates:
                    color = Colors.Green;
                    break;
                case BravilioBucketUpdateState.UpdatesPending:
                    color = Colors.Blue;
                    break;
                case BravilioBucketUpdateState.DownloadingUpdates:
                    color = Colors.Blue;
                    break;
                case BravilioBucketUpdateState.ReadyToInstall:
                    color = Colors.Green;
                    break;
                case BravilioBucketUpdateState.Error:
                    color = Colors.Red;
                    break;
                default:
                    break;
            }

            // A new SolidColorBrush is created on every conversion, so bindings never share one
            // brush instance.
            return new SolidColorBrush(color);
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }

    public class BravilioLicInstallStateToBrushConv : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(Brush))
            {
                throw new InvalidOperationException("The target must be Brush");
            }

            if (value.GetType() != typeof(BravilioLicInstallState))
            {
                throw new Exception("value passed in must be BravilioLicInstallState");
            }

            // Black remains only for values without a case. Note that WPF's DarkGray is lighter
            // than its Gray, so NotStartedYet renders paler than NoUpatesNeeded.
            Color color = Colors.Black;

            switch ((BravilioLicInstallState)value)
            {
                case BravilioLicInstallState.NotStartedYet:
                    color = Colors.DarkGray;
                    break;
                case BravilioLicInstallState.InstallingNow:
                    color = Colors.Blue;
                    break;
                case BravilioLicInstallState.NoUpatesNeeded:
                    color = Colors.Gray;
                    break;
                case BravilioLicInstallState.ErrorOccurred:
                    color = Colors.Red;
                    break;
                case BravilioLicInstallState.InstalledOK:
                    color = Colors.Green;
                    break;
            }

            return new SolidColorBrush(color);
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }

    /// <summary>
    /// Colors a main message by its type. The boolean ConverterParameter affects only the None
    /// case: true chooses black, and anything else chooses gray.
    /// </summary>
    public class MainMsgTypeToBrushConv : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(Brush))
            {
                throw new InvalidOperationException("The target must be Brush");
            }

            if (value.GetType() != typeof(MainMsgType))
            {
                throw new Exception("value passed in must be MainMsgType");
            }

            bool bUseBrightColors = false;
            // A null parameter keeps the default false, and a parameter that cannot be read as a
            // boolean is ignored in the same way.
            if (parameter != null)
            {
                try
                {
                    bUseBrightColors = System.Convert.ToBoolean(parameter);
                }
                catch { }
            }

            Color resultColor = Colors.Black;

            switch ((MainMsgType)value)
            {
                case MainMsgType.None:
                    resultColor = (bUseBrightColors ? Colors.Black : Colors.Gray);  //no special color, use Black or Gray
                    break;
                case MainMsgType.Info:
                    resultColor = Colors.Blue;
                    break;
                case MainMsgType.Warning:
                    resultColor = Color.FromRgb(150, 150, 0);
                    break;
                case MainMsgType.Error:
                    resultColor = Colors.Red;
                    break;
            }

            return new SolidColorBrush(resultColor);
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
