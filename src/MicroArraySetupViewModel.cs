/*
 * Backs the microarray setup dialog. It lists predefined microarray types plus types queried from
 * the data engine, loads dyes, tracks two dye choices with their units, and derives a
 * concentration factor from the chosen type or, for oligo types, from a typed sequence. Data
 * engine replies arrive as events: each handler is subscribed before its query, unsubscribes
 * itself, and applies the reply on the UI thread. On open it restores settings from dialog
 * parameters, and on close it returns them under the same keys. Selecting a type resets Factor or
 * clears Sequence, so values that override these are applied after the type is chosen.
 */
using System.Collections.ObjectModel;
using Pegasus.Common.Constants;
using Pegasus.Client.Core.Domain;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Infrastructure.Services;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Core.ViewObjects;
using Prism.Services.Dialogs;
using Pegasus.Client.Core.CommonUI.Dialogs;
using Pegasus.Client.Core.Resources.Localization;
using System;
using System.Collections.Generic;
using Pegasus.Common.Contracts.DataEngine;
using System.Linq;
using Prism.Commands;
using CommonServiceLocator;

namespace Pegasus.Client.Modules.NucleicAcid
{
    public class MicroArraySetupViewModel : DialogViewModelBase
    {
        /// <summary>
        /// Sends the dye and microarray queries; their results come back through the event
        /// aggregator, not as return values.
        /// </summary>
        private IDataEngineClient _dataEngineClient;

        public MicroArraySetupViewModel(IDataEngineClient dataEngineClient)
        {
            _dataEngineClient = dataEngineClient;
            DispatcherService = ServiceLocator.Current.GetInstance<IDispatcherService>();
            SignatureEngineClient = ServiceLocator.Current.GetInstance<ISignatureEngineClient>();
            DialogService = ServiceLocator.Current.GetInstance<IDialogService>();

            // Kept in an observable collection so that data engine types added later by
            // HandleMicroArrayQueryEvent reach the bound list.
            this.MicroArrayTypes = new ObservableCollection<MicroArrayType>(DomainHelper.GetPredefinedMicroArrayTypes());

            // Only starts the query; Dyes stays empty until the reply is shown, so both dye
            // selections read as null until then.
            LoadDyes();

            // Must run before the next two lines, which read the first unit.
            InitializeUnits();
            DyeUnit1 = Units.First();
            DyeUnit2 = Units.First();

            // Ssdna is the preferred starting type, with the first listed type as fallback;
            // assigning it runs SelectedMicroArrayTypeChanged, so for Ssdna the factor starts at
            // 33.
            var microArrayTypeSsdna = MicroArrayTypes.Where(x => x.Type == MicroArrayTypeEnum.Ssdna).FirstOrDefault();

            if (microArrayTypeSsdna == null)
            {
                SelectedMicroArrayType = MicroArrayTypes.First();
            }
            else
            {
                SelectedMicroArrayType = microArrayTypeSsdna;
            }

            this.IsAnalysisCorrectionChecked = ConfigurationData.AnalysisCorrection;
            // Kept as a string formatted with the invariant culture, so the decimal separator is a
            // dot whatever the user's locale.
            this.AnalysisCorrectionWavelength = ConfigurationData.AnalysisWavelength.ToString(System.Globalization.CultureInfo.InvariantCulture);

            // The command parameter is the text to append, so each button press adds its bases to
            // the end of Sequence.
            AddToSequenceCommand = new DelegateCommand<string>(this.AddToSequence);
        }

        #region Dependency Properties
        private IDispatcherService DispatcherService { get; }
        private IDialogService DialogService { get; }
        private ISignatureEngineClient SignatureEngineClient { get; }

        public DelegateCommand<string> AddToSequenceCommand { get; set; }

        private string _sequence;
        public string Sequence
        {
            get
            {
                return _sequence;
            }
            set
            {
                // The close command is asked to re-check its state, and Calculate reruns, so
                // Factor always follows the current sequence.
                SetProperty(ref _sequence, value);
                CloseDialogCommand.RaiseCanExecuteChanged();
                this.Calculate();
            }
        }

        private ObservableCollection<MicroArrayType> _MicroArrayTypes;
        public ObservableCollection<MicroArrayType> MicroArrayTypes
        {
            get { return _MicroArrayTypes; }
            set
            {
                SetProperty(ref _MicroArrayTypes, value);
            }
        }

        /// <summary>
        /// The type passed in on open, kept so the selection can be re-matched by name once data
        /// engine types arrive; null when no type was passed.
        /// </summary>
        private MicroArrayType _currentMicroArrayType;
        private MicroArrayType _selectedMicroArrayType;
        public MicroArrayType SelectedMicroArrayType
        {
            get { return _selectedMicroArrayType; }
            set
            {
                // Assigning the same instance again returns before SelectedMicroArrayTypeChanged,
                // so reselecting the current type neither resets Factor nor clears Sequence.
                if (_selectedMicroArrayType == value)
                    return;

                SetProperty(ref _selectedMicroArrayType, value);
                this.SelectedMicroArrayTypeChanged();
            }
        }

        private string _dyeUnit1;
        private string _dyeUnit2;

        public string DyeUnit1
        {
            get { return _dyeUnit1; }
            set
            {
                this.SetProperty(ref _dyeUnit1, value);
            }
        }

        public string DyeUnit2
        {
            get { return _dyeUnit2; }
            set
            {
                this.SetProperty(ref _dyeUnit2, value);
            }
        }

        public List<string> Units { get; set; }

        private void InitializeUnits()
        {
            // The first entry, "pmol/µL", is the default for both dye units.
            Units = new List<string> { "pmol/µL", "µM", "mM" };
        }

        private double _factor;
        /// <summary>
        /// Set per type by SelectedMicroArrayTypeChanged, from the sequence by Calculate, or from
        /// the "Factor" parameter for Other types.
        /// </summary>
        public double Factor
        {
            get
            {
                return this._factor;
            }
            set { SetProperty(ref _factor, value); }
        }

        private ObservableCollection<Dye> _dyes = new ObservableCollection<Dye>();

        private bool _isValidMicroArrayType;
        private bool _isOligoMicroArrayType;
        private bool _isOtherMicroArrayType;
        private bool _isAnalysisCorrectionChecked;
        private string _AnalysisCorrectionWavelength;

        public bool IsValidMicroArrayType
        {
            get
            {
                return this._isValidMicroArrayType;
            }
            set { SetProperty(ref _isValidMicroArrayType, value); }
        }

        public bool IsOligoMicroArrayType
        {
            get
            {
                return this._isOligoMicroArrayType;
            }
            set { SetProperty(ref _isOligoMicroArrayType, value); }
        }

        public bool IsOtherMicroArrayType
        {
            get
            {
                return this._isOtherMicroArrayType;
            }
            set { SetProperty(ref _isOtherMicroArrayType, value); }
        }

        public bool IsAnalysisCorrectionChecked
        {
            get
            {
                return this._isAnalysisCorrectionChecked;
            }
            set { SetProperty(ref _isAnalysisCorrectionChecked, value); }
        }

        public string AnalysisCorrectionWavelength
        {
            get
            {
                return this._AnalysisCorrectionWavelength;
            }
            set { SetProperty(ref _AnalysisCorrectionWavelength, value); }
        }

        public ObservableCollection<Dye> Dyes
        {
            get
            {
                return _dyes;
            }
            set
            {
                SetProperty(ref _dyes, value);
            }
        }

        private Dye _selectedDye1;
        public Dye SelectedDye1
        {
            get
            {
                // Falls back to the first dye once the list has items, writing the field without a
                // change notification; ShowDyes raises the notification itself.
                if (_selectedDye1 == null && Dyes.Count > 0)
                {
                    if (Dyes != null && Dyes.Count > 0)
                    {
                        _selectedDye1 = Dyes[0];
                    }
                }
                return _selectedDye1;
            }
            set
            {
                // Skips SelectedDyeChanged when the same instance is set again.
                if (_selectedDye1 == value)
                {
                    return;
                }
                SetProperty(ref _selectedDye1, value);
                SelectedDyeChanged();
            }
        }

        private Dye _selectedDye2;
        public Dye SelectedDye2
        {
            get
            {
                // Same first-dye fallback as SelectedDye1.
                if (_selectedDye2 == null && Dyes.Count > 0)
                {
                    if (Dyes != null && Dyes.Count > 0)
                    {
                        _selectedDye2 = Dyes[0];
                    }
                }
                return _selectedDye2;
            }
            set
            {
                if (_selectedDye2 == value)
                {
                    return;
                }
                SetProperty(ref _selectedDye2, value);
                SelectedDyeChanged();
            }
        }

        private void SelectedDyeChanged()
        {
            // The value is discarded; reading the property only triggers the getter's fallback to
            // the first dye when none is selected.
            _ = this.SelectedDye1;
        }

        private void LoadDyes()
        {
            // The subscription is made before the query so that the reply is not missed.
            EventAggregator.GetEvent<Prism.Events.PubSubEvent<IDyeQueryResponseEvent>>().Subscribe(HandleQueryResponse);
            _dataEngineClient.QueryDyes();
        }

        private void HandleQueryResponse(IDyeQueryResponseEvent response)
        {
            // Unsubscribing first means each query's reply is handled once.
            EventAggregator.GetEvent<Prism.Events.PubSubEvent<IDyeQueryResponseEvent>>().Unsubscribe(HandleQueryResponse);
            // The bound collection is updated through the dispatcher rather than on the thread
            // that delivered the event.
            DispatcherService.BeginInvoke(() => ShowDyes(response));
        }

        private void ShowDyes(IDyeQueryResponseEvent response)
        {
            Dyes.Clear();

            // Default dyes come first in Sequence order, followed by the others in reply order;
            // for example, defaults with Sequence 2 and 1 followed by non-default X give [1, 2,
            // X].
            var dyes = response.Dyes.Where(x => x.IsDefault).OrderBy(x => x.Sequence).ToList();
            var others = response.Dyes.Where(x => !x.IsDefault).ToList();
            dyes.AddRange(others);

            // Each record becomes a new Dye, so earlier selections no longer match any list item
            // by reference.
            Dyes.AddRange(dyes.Select(dyeData => new Dye
            {
                Id = dyeData.Id,
                Name = dyeData.Name,
                Coefficient = dyeData.Coefficient,
                WaveLength = dyeData.WaveLength,
                Unit = dyeData.Unit,
                Correction260 = dyeData.Correction260,
                Correction280 = dyeData.Correction280,
                IsLocked = dyeData.IsLocked,
                IsDefault = dyeData.IsDefault
            }));

            // Selections are re-matched by Id. A null selection first falls back to the new first
            // dye. An Id absent from the new list stores null, and the next read falls back to the
            // first dye.
            SelectedDye1 = Dyes.FirstOrDefault(dye => dye.Id == SelectedDye1.Id);
            SelectedDye2 = Dyes.FirstOrDefault(dye => dye.Id == SelectedDye2.Id);

            // Raised explicitly because the getters can change their fields silently and Dyes was
            // changed in place.
            RaisePropertyChanged("Dyes");
            RaisePropertyChanged("SelectedDye1");
            RaisePropertyChanged("SelectedDye2");
        }

        /// <summary>
        /// Built once at construction, with the range 220 to 850 inserted into the localized
        /// message.
        /// </summary>
        private string _AnalysisOutOfRange = string.Format(Pegasus.Client.Core.Resources.Localization.Strings.EnterWavelengthRange, 220, 850);
        public string AnalysisOutOfRange
        {
            get
            {
                return _AnalysisOutOfRange;
            }
            set
            {
                SetProperty(ref _AnalysisOutOfRange, value);
            }
        }
        #endregion

        #region Dialog Methods
        private void AddToSequence(string newBase)
        {
            // Goes through the Sequence setter, so Factor is recalculated after every appended
            // base.
            Sequence += newBase;
        }

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            // Should not set Sequence field to blank here
            // When user go to the results page and come back, the Sequence field will be overwritten
            // because OnDialogOpened() will set the Sequence field to blank again.
            base.OnDialogOpened(parameters);

            // Types from the data engine are requested on every open; only new ones are added.
            // Their arrival may change the selection again to match the type passed in.
            EventAggregator.GetEvent<Prism.Events.PubSubEvent<IMicroArrayQueryResponseEvent>>().Subscribe(HandleMicroArrayQueryEvent);
            // HandleMicroArrayQueryEvent unsubscribes itself, so only one reply per open is
            // applied.
            _dataEngineClient.QueryMicroarraies();

            // With no parameters or no types, nothing is restored and the current values stay.
            if (parameters == null || MicroArrayTypes == null || MicroArrayTypes.Count == 0)
                return;

            // A value that is not a MicroArrayType returns early and skips every restore below,
            // including dyes and units.
            if (parameters.TryGetValue("MicroArrayType", out object obj) && obj != null)
            {
                var microArrayType = obj as MicroArrayType;
                if (microArrayType == null)
                {
                    return;
                }

                _currentMicroArrayType = microArrayType;
                // Matched by Name because the list holds its own instances; with no match the
                // selection becomes null, the type flags keep their old values, and
                // HandleMicroArrayQueryEvent may find the type later.
                SelectedMicroArrayType = MicroArrayTypes.FirstOrDefault(i => i.Name == microArrayType.Name);

                // Only Other types restore a factor, and only after selection, because selecting
                // Other first sets 33; for example, a passed factor of 12.5 replaces that 33.
                if ((SelectedMicroArrayType?.Type == MicroArrayTypeEnum.Other) && parameters.TryGetValue("Factor", out float factor))
                {
                    Factor = factor;
                }
            }

            if (parameters.TryGetValue("SelectedDye1", out Dye dye1) && dye1 != null)
            {
                SelectedDye1 = dye1;
            }
            if (parameters.TryGetValue("SelectedDye2", out Dye dye2) && dye2 != null)
            {
                SelectedDye2 = dye2;
            }

            // A missing or empty unit falls back to the first unit rather than keeping the
            // previous choice.
            if (parameters.TryGetValue("DyeUnit1", out string dyeUnit1) && !string.IsNullOrEmpty(dyeUnit1))
            {
                DyeUnit1 = dyeUnit1;
            }
            else
            {
                DyeUnit1 = Units.First();
            }

            if (parameters.TryGetValue("DyeUnit2", out string dyeUnit2) && !string.IsNullOrEmpty(dyeUnit2))
            {
                DyeUnit2 = dyeUnit2;
            }
            else
            {
                DyeUnit2 = Units.First();
            }

            if (parameters.TryGetValue("AnalysisCorrection", out bool analysisCorrection))
            {
                IsAnalysisCorrectionChecked = analysisCorrection;
            }

            // The wavelength is restored only when correction is checked after the line above;
            // otherwise it keeps its current text.
            if (IsAnalysisCorrectionChecked && parameters.TryGetValue("AnalysisCorrectionWavelength", out float analysisCorrectionWavelength))
            {
                AnalysisCorrectionWavelength = analysisCorrectionWavelength.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }

            // Restored last and only for oligo types, because selecting an oligo type clears
            // Sequence; setting it recomputes Factor.
            if (parameters.TryGetValue("Sequence", out string seq) && (seq != null) && IsOligoMicroArrayType)
            {
                Sequence = seq;
            }
        }

        protected override bool CanExecuteCloseDialog(string parameter)
        {
            // Closing is allowed whatever the parameter or the sequence.
            return true;
        }

        /// <summary>
        /// The result is always OK. It uses the keys OnDialogOpened reads, so passing it back on
        /// the next open restores these settings.
        /// </summary>
        protected override DialogResult CreateResult(string parameter)
        {
            var parameters = new DialogParameters
            {
                { "MicroArrayType", SelectedMicroArrayType },
                { "AnalysisCorrection", IsAnalysisCorrectionChecked },
                { "AnalysisCorrectionWavelength", AnalysisCorrectionWavelength},
                { "SelectedDye1", SelectedDye1 },
                { "SelectedDye2", SelectedDye2 },
                { "DyeUnit1", DyeUnit1 },
                { "DyeUnit2", DyeUnit2 },
                { "Factor", Factor }
            };

            // Sequence is included only for oligo types, which matches the only case in which
            // OnDialogOpened restores it.
            if (IsOligoMicroArrayType)
            {
                parameters.Add("Sequence", Sequence);
            }

            return new DialogResult(ButtonResult.OK, parameters);
        }
        #endregion

        #region Oligo Properties
        private void Calculate()
        {
            OligoCalcCmd.OligoSequence = this.Sequence;

            // Every type other than OligoDna, not just OligoRna, is sent to the calculation as
            // "RNA".
            OligoCalcCmd.NucleicAcidType = this.SelectedMicroArrayType.Type == MicroArrayTypeEnum.OligoDna ?
             "DNA" : "RNA";

            OligoCalcCmd.CalculateOligoProperties();

            // Rounded to two decimals, for example 33.456 becomes 33.46; exact midpoints round to
            // even.
            this.Factor = Math.Round(OligoCalcCmd.ConcentrationFactor, 2);
        }

        private void SelectedMicroArrayTypeChanged()
        {
            // A null selection leaves the flags and Factor unchanged.
            if (null == this.SelectedMicroArrayType)
                return;

            this.IsValidMicroArrayType = (this.SelectedMicroArrayType.Type != MicroArrayTypeEnum.Invalid);
            this.IsOligoMicroArrayType = ((this.SelectedMicroArrayType.Type == MicroArrayTypeEnum.OligoDna)
                || (this.SelectedMicroArrayType.Type == MicroArrayTypeEnum.OligoRna));

            this.IsOtherMicroArrayType = (this.SelectedMicroArrayType.Type == MicroArrayTypeEnum.Other);

            // Dna gives 50, Rna 40, Ssdna and Other 33. Oligo types clear Sequence, whose setter
            // recomputes Factor from the empty sequence. Invalid changes only the flags.
            if ((this.SelectedMicroArrayType.Type != MicroArrayTypeEnum.Invalid) )
            {
                switch (this.SelectedMicroArrayType.Type)
                {
                    case MicroArrayTypeEnum.Dna: this.Factor = 50f; break;
                    case MicroArrayTypeEnum.Rna: this.Factor = 40f; break;
                    case MicroArrayTypeEnum.Ssdna:
                    case MicroArrayTypeEnum.Other: this.Factor = 33f; break;
                    case MicroArrayTypeEnum.OligoDna: this.Sequence = ""; break;
                    case MicroArrayTypeEnum.OligoRna: this.Sequence = ""; break;
                }
            }
        }

        private void HandleMicroArrayQueryEvent(Pegasus.Common.Contracts.DataEngine.IMicroArrayQueryResponseEvent microArrayQueryResponse)
        {
            Extensions.RunOnUI(() =>
            {
                // Every type from the data engine is treated as Other, so it starts with factor 33
                // unless a factor is passed in. A type already listed by an earlier open is not
                // added again.
                MicroArrayTypes.AddRange(microArrayQueryResponse.MicroArraies.Where(m => MicroArrayTypes.All(t => t.Name != m.Name)).Select(m => new MicroArrayType
                {
                    Id = m.MicroArrayId,
                    Name = m.Name,
                    Description = m.Description,
                    Epsilon1000 = m.ExtCoeff1000,
                    ExtCoeff = m.ExtCoeff,
                    MWkda = m.MolWeight,
                    IsMolar = m.ProteinSubType == "Molar",
                    Type = MicroArrayTypeEnum.Other,
                }).ToList());

                // When no type was passed on open, the selection stays as it is.
                if (_currentMicroArrayType == null)
                {
                    return;
                }

                // A predefined type re-matches the same instance, so the guard keeps a restored
                // Factor; a data engine type now found becomes selected, and its factor is set to
                // 33.
                SelectedMicroArrayType = MicroArrayTypes.FirstOrDefault(i => i.Name == _currentMicroArrayType.Name);
            });
            // The next open subscribes again before it sends its query.
            EventAggregator.GetEvent<Prism.Events.PubSubEvent<IMicroArrayQueryResponseEvent>>().Unsubscribe(HandleMicroArrayQueryEvent);
        }
        #endregion
    }
}
