/*
 * Groups two FilterViewModel instances under a lettered title and lets a chosen
 * ChannelCompensation drive both of them. Setting SelectedCompensation to a non-null value raises
 * change notification first. It then copies CustomCompensation's CustomEQ1 into the first filter
 * and CustomEQ2 into the second. Both filters are made editable only when the selected key
 * contains "custom", ignoring case. Last, the selected key goes to CompensationChangedCommand if
 * one is set. CustomCompensation is read on every non-null selection, so it has to be assigned
 * before one is made.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using RALBEVAN.Framework;
using RALLAREX.SoundTools.Model;

namespace RALLAREX.SoundTools.Features.Advanced
{
    public class FilterGroupViewModel : ViewModelBase
    {
        private readonly ObservableCollection<FilterViewModel> _Filters;
        private readonly FilterViewModel _FirstFilter;
        private readonly FilterViewModel _SecondFilter;
        private int _GroupNumber;
        private ChannelCompensation _SelectedCompensation;
        private ChannelCompensation _CustomCompensation;
        private ObservableCollection<ChannelCompensation> _Compensations;
        private Action<string> _CompensationChangedCommand;

        /// <summary>
        /// Filters holds the two given filters in first, second order. The compensations collection
        /// is stored as passed, not copied.
        /// </summary>
        public FilterGroupViewModel(int channelNumber, int groupNumber, FilterViewModel firstFilter, FilterViewModel secondFilter, ObservableCollection<ChannelCompensation> compensations)
        {
            _FirstFilter = firstFilter;
            _SecondFilter = secondFilter;
            _Compensations = compensations;
            _GroupNumber = groupNumber;
            _Filters = new ObservableCollection<FilterViewModel>();
            _Filters.Add(firstFilter);
            _Filters.Add(secondFilter);
        }

        public String Title
        {
            // Adding 64 turns the group number into an uppercase letter, so group 1 gives
            // "Predefined Compensation A" and group 3 gives "C".
            get { return "Predefined Compensation " + ((char) (_GroupNumber + 64)); }
        }

        public ChannelCompensation SelectedCompensation
        {
            get { return _SelectedCompensation; }
            set
            {
                _SelectedCompensation = value;
                Signal("SelectedCompensation");
                // A null selection only notifies bindings and leaves both filters as they were.
                if (_SelectedCompensation == null)
                    return;
                HandleCompensationChange();
            }
        }

        public ChannelCompensation CustomCompensation
        {
            get { return _CustomCompensation; }
            set
            {
                _CustomCompensation = value;
                Signal("CustomCompensation");
            }
        }

        private void HandleCompensationChange()
        {
            Update(_FirstFilter, _CustomCompensation.CustomEQ1);
            Update(_SecondFilter, _CustomCompensation.CustomEQ2);
            // The callback runs only after both filters hold their new values.
            if (CompensationChangedCommand == null)
                return;
            CompensationChangedCommand(_SelectedCompensation.Key);
        }

        private void Update(FilterViewModel f, ChannelCustomEQFilter c)
        {
            f.Filter = c;
            // For example, a key such as "Custom 2" enables editing, while any key without
            // "custom" locks both filters.
            f.IsEnabled = _SelectedCompensation.Key.ToLower().Contains("custom");
        }

        public void ViewLoaded()
        {
            foreach (var filter in _Filters)
            {
                filter.SetViewLoaded();
            }
        }

        public ObservableCollection<ChannelCompensation> Compensations
        {
            get { return _Compensations; }
            set
            {
                _Compensations = value;
                Signal("Compensations");
                // Re-signalling SelectedCompensation lets a bound selector re-check its choice
                // against the new list. The filter update does not run here, because the setter is
                // not invoked.
                Signal("SelectedCompensation");
            }
        }

        public ObservableCollection<FilterViewModel> Filters
        {
            get { return _Filters; }
        }

        public Action<string> CompensationChangedCommand
        {
            get { return _CompensationChangedCommand; }
            set { _CompensationChangedCommand = value; }
        }

        public FilterViewModel FirstFilter
        {
            get { return _FirstFilter; }
        }

        public FilterViewModel SecondFilter
        {
            get { return _SecondFilter; }
        }
    }

}
