/*
 * One row of the IFC mapping grid: it pairs an imported space with the project room chosen for it
 * and a duplicate flag. SelectedRoom and HasDuplicate raise PropertyChanged on every set, so bound
 * cells follow changes made from code. PurposeDisplay is recomputed from the source's use code on
 * each read.
 */
using System;
using System.ComponentModel;

namespace categories.BIM
{
    public class IfcMappingItem : INotifyPropertyChanged
    {
        private categories.BaseClasses.IRoom _selectedRoom;
        private bool _hasDuplicate;

        public int Index { get; set; }
        public IfcRoomDto Source { get; set; }
        public string PurposeDisplay
        {
            get
            {
                var code = Source?.SpaceUseCode;
                // A null Source or a blank code yields an empty label rather than a marker.
                if (string.IsNullOrWhiteSpace(code)) return string.Empty;
                // Codes that IfcSpaceUseCodes reports as non-categorized get a "(not categorized)"
                // suffix, e.g. "ПЗ 01" is shown with that suffix appended.
                return IfcSpaceUseCodes.IsNonCategorized(code) ? code + " (не категорируется)" : code;
            }
        }
        public categories.BaseClasses.IRoom SelectedRoom
        {
            get => _selectedRoom;
            set { _selectedRoom = value; OnPropertyChanged(nameof(SelectedRoom)); }
        }
        public bool HasDuplicate
        {
            get => _hasDuplicate;
            set { _hasDuplicate = value; OnPropertyChanged(nameof(HasDuplicate)); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
