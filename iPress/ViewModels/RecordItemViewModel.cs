/*
 * Presents one reading stored in MPa: Bar output multiplies by ten and truncates, so 2.57 shows as
 * "25 Bar" or "2.6 MPa". A Percent of 0.5 or more counts as OK, and anything below counts as a
 * fail.
 */
using iPress.Services;

namespace iPress.ViewModels
{
    public class RecordItemViewModel
    {
        public int Id { get; set; }
        public double Value { get; set; }
        public string ValueString
        {
            get
            {
                if (Settings.Instance.PresureUnit == "Bar")
                    return $"{(int)(Value * 10)} Bar";
                return $"{Value:0.#} MPa";
            }
        }
        public double Percent { get; set; }
        public bool IsOK
        {
            get { return Percent >= 0.5; }
        }
        public bool IsFail
        {
            get { return Percent < 0.5; }
        }
    }
}
