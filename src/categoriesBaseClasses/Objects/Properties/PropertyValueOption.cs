/*
 * Says whether a property value is entered by the user or calculated. The extension returns the
 * Russian display text for each option.
 */
using System;

namespace categories.Objects.Properties
{
    public enum PropertyValueOption
    {
        ByUser,
        Calculated
    }

    public static class PropertyValueOptionExtentions
    {
        public static string ToLocalizedString(this PropertyValueOption option)
        {
            switch (option)
            {
                case PropertyValueOption.ByUser:
                    return "ввести значение";
                case PropertyValueOption.Calculated:
                    return "рассчитать";
                default:
                    // Any value outside the two members, such as a cast integer, throws instead of
                    // returning text.
                    throw new NotImplementedException();
            }
        }
    }
}
