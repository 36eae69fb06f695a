/*
 * Wraps Xamarin.Forms page dialogs as extension methods that supply the localized OK and Cancel
 * button labels. The integer and double prompts share one flow: show a prompt with a numeric
 * keyboard, treat cancel or blank input as failure, parse the trimmed text, then reject values
 * outside the bounds after showing an alert that names the bound. Both return a PromptResult, so
 * callers check OK before reading Result.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace iPress
{
    /// <summary>
    /// OK is true only when the value constructor is used. The parameterless one leaves Result as
    /// default(T), so a failed int prompt holds 0, which looks like a real zero unless OK is
    /// checked.
    /// </summary>
    public class PromptResult<T>
    {
        public bool OK { get; }

        public T Result { get; }

        public PromptResult(T result)
        {
            this.OK = true;
            this.Result = result;
        }

        public PromptResult()
        {
            this.OK = false;
        }
    }

    static class PageHelper
    {
        public static async Task<PromptResult<int>> PromptIntAsync(this Page page, string message, string title = null, string placeholder = null, int? initialValue = null, int min = int.MinValue, int max = int.MaxValue)
        {
            var value = await page.DisplayPromptAsync(
                title: title, 
                message: message,
                accept: Resx.AppResources.OK,
                cancel: Resx.AppResources.Cancel,
                placeholder: placeholder,
                keyboard: Keyboard.Numeric,
                initialValue: initialValue?.ToString()
            );

            // A null value from cancelling, or text that is only whitespace, counts as no answer
            // and shows no alert.
            if (string.IsNullOrWhiteSpace(value))
            {
                return new PromptResult<int>();
            }

            try
            {
                // Text that is not an integer, or lies outside the Int32 range, throws here and
                // lands in the catch. For example, "3.5" fails this way.
                var result = Convert.ToInt32(value.Trim());

                // Both bounds are inclusive. With min 1, input 1 passes, while 0 shows the alert
                // and fails. The default bounds of int.MinValue and int.MaxValue turn the check
                // off.
                if (result < min)
                {
                    await page.DisplayAlert(null, $"{Resx.AppResources.InputMastGreaterThan} {min}", Resx.AppResources.OK);
                    return new PromptResult<int>();
                }

                if (result > max)
                {
                    await page.DisplayAlert(null, $"{Resx.AppResources.InputMastLessThan} {max}", Resx.AppResources.OK);
                    return new PromptResult<int>();
                }

                return new PromptResult<int>(result);
            }
            catch (Exception)
            {
                // A parse failure returns a failed result with no alert, unlike an out-of-range
                // value.
                return new PromptResult<int>();
            }
        }

        public static async Task<PromptResult<double>> PromptDoubleAsync(this Page page, string message, string title = null, string placeholder = null, double? initialValue = null, double min = double.MinValue, double max = double.MaxValue)
        {
            var value = await page.DisplayPromptAsync(
                title: title,
                message: message,
                accept: Resx.AppResources.OK,
                cancel: Resx.AppResources.Cancel,
                placeholder: placeholder,
                keyboard: Keyboard.Numeric,
                initialValue: initialValue?.ToString()
            );

            if (string.IsNullOrWhiteSpace(value))
            {
                return new PromptResult<double>();
            }

            try
            {
                var result = Convert.ToDouble(value.Trim());

                if (result < min)
                {
                    await page.DisplayAlert(null, $"{Resx.AppResources.InputMastGreaterThan} {min}", Resx.AppResources.OK);
                    return new PromptResult<double>();
                }

                if (result > max)
                {
                    await page.DisplayAlert(null, $"{Resx.AppResources.InputMastLessThan} {max}", Resx.AppResources.OK);
                    return new PromptResult<double>();
                }

                return new PromptResult<double>(result);
            }
            catch (Exception)
            {
                return new PromptResult<double>();
            }
        }

        /// <summary>
        /// Returns the raw text, or null on cancel, with the default keyboard and no validation.
        /// </summary>
        public static async Task<string> PromptAsync(this Page page, string message, string title = null, string placeholder = null, string initialValue = null)
        {
            return await page.DisplayPromptAsync(
                title: title,
                message: message,
                accept: Resx.AppResources.OK,
                cancel: Resx.AppResources.Cancel,
                placeholder: placeholder,
                initialValue: initialValue
            );
        }

        public static async Task AlartAsync(this Page page, string message, string title = null)
        {
            await page.DisplayAlert(
                title: title,
                message: message,
                cancel: Resx.AppResources.OK
                );
        }

        /// <summary>
        /// True when the user picks OK, false when they pick Cancel.
        /// </summary>
        public static async Task<bool> AlartYesNoAsync(this Page page, string message, string title = null)
        {
            return await page.DisplayAlert(
                title: title,
                message: message,
                accept: Resx.AppResources.OK,
                cancel: Resx.AppResources.Cancel
                );
        }
    }
}
