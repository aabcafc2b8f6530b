/*
 * Defines a two-value option telling whether a property value is entered by the user or
 * calculated.
 */
using telrara;
using telrara.Dialogs.Strings;
using telrara.Objects;
using categories.BaseClasses;

namespace categories.Objects.Properties {
    public enum PropertyValueOption {
        ByUser,
        Calculated
    }
}
