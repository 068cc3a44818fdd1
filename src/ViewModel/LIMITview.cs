/*
 * Holds the state that a limiter editing screen binds to for one input or output channel of a DSP
 * device, and keeps that state in step with the device's limiter data objects. A channel header
 * picks the peak and RMS limiter formats from the device model data, and the data objects for
 * those formats are built from the same header. SetMinMax and SetVisible then set the control
 * ranges and decide which control groups are enabled. UpdateData copies values out of the data
 * objects into numeric and text properties. ValueChange, ValueINC, ValueDEC, LimitTypeChange,
 * LimitBypass and AmpLimitChange write edits back into the data objects. Property changes are
 * announced by hand through OnPropertyChanged, and the RESupdate flag makes ValueChange ignore
 * calls that arrive while a setup, refresh or step is in progress.
 */
using DSPcore.lib;
using static DSPcore.lib.DataStruct;
using static DSPcore.lib.kStruct;
using DSPcore.lib.ViewModels;
using System.ComponentModel;

namespace QuanoTix.ViewModel
{
    /// <summary>
    /// View model for the limiter page. The two format fields decide which data object each method
    /// reads or writes. Dynamic and MultiDynamic peak use LimitData, and Limiter4p0 uses
    /// LimitExpPeakData or LimitExpRMSData. An RMS stage in the Dynamic format also goes through
    /// LimitData.
    /// </summary>
    public class LIMITview : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for one property name. None of the properties in this class
        /// notify on their own, so each method that changes a bound value calls this with the exact
        /// property name as a string. The name must match the property exactly, or bindings will
        /// not see the change.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Text key for the bypass state. UpdateData sets it to either limit_off or limit_on, and
        /// it reads limit_off until the first refresh.
        /// </summary>
        public string bLimitBypass { get; set; } = @"limit_off";

        /// <summary>
        /// Each setting is kept twice: as a numeric value and as a b-prefixed display string.
        /// UpdateData, ValueINC and ValueDEC write both forms. ValueChange writes only the string
        /// form.
        /// </summary>
        public short PeakThresh { get; set; }
        public string bPeakThresh { get; set; } = "0";
        public double PeakRatio { get; set; }
        public string bPeakRatio { get; set; } = "0";
        /// <summary>
        /// PeakHold and PeakDecay also carry the MultiDynamic amp hold and release values.
        /// UpdateData copies those values only for channels on the external variant.
        /// </summary>
        public UInt16 PeakHold { get; set; }
        public string bPeakHold { get; set; } = "0";
        public UInt16 PeakDecay { get; set; }
        public string bPeakDecay { get; set; } = "0";
        public UInt16 PeakAttack { get; set; }
        public string bPeakAttack { get; set; } = "0";
        public UInt16 PeakKnee { get; set; }
        public string bPeakKnee { get; set; } = "0";
        /// <summary>
        /// Copied from LimitExpPeakData.type by UpdateData. SetVisible reads the same type from the
        /// data object itself to decide whether the ratio control is enabled.
        /// </summary>
        public UInt16 PeakType { get; set; }

        /// <summary>
        /// RMS counterparts of the peak values. In the Dynamic format, RMSHold and bRMSHold carry
        /// the data object's rmsTC time constant, and both Attack and Hold edits write to it.
        /// </summary>
        public short RMSthresh { get; set; }
        public string bRMSthresh { get; set; } = "0";
        public double RMSratio { get; set; }
        public string bRMSratio { get; set; } = "0";
        public UInt16 RMSHold { get; set; }
        public string bRMSHold { get; set; } = "0";
        public UInt16 RMSDecay { get; set; }
        public string bRMSDecay { get; set; } = "0";
        public UInt16 RMSattack { get; set; }
        public string bRMSattack { get; set; } = "0";
        public UInt16 RMSknee { get; set; }
        public string bRMSknee { get; set; } = "0";
        public UInt16 RMStype { get; set; }

        /// <summary>
        /// Radio-button flags for the amp hold and release choices. UpdateAmpRadio sets them from
        /// LimitData.peakHold and peakDecay, where 0 is slow, 1 is normal and 2 is fast.
        /// </summary>
        public bool AmpHoldSlow { get; set; }
        public bool AmpHoldNormal { get; set; }
        public bool AmpHoldFast { get; set; }
        public bool AmpReleaseSlow { get; set; }
        public bool AmpReleaseNormal { get; set; }
        public bool AmpReleaseFast { get; set; }

        /// <summary>
        /// Enable flags for the peak control groups. SetVisible recomputes them from the peak
        /// format and, for Limiter4p0, from the limiter type.
        /// </summary>
        public bool PeakAttackEnable { get; set; }
        public bool PeakKneeEnable { get; set; }
        public bool PeakRatioEnable { get; set; }
        public bool PeakTypeEnable { get; set; }

        /// <summary>
        /// PeakLimitEnable turns on the peak limiter panel for the Dynamic and Limiter4p0 formats.
        /// PeakAMPEnable turns on the amp panel for MultiDynamic. SetVisible clears both flags
        /// before it decides.
        /// </summary>
        public bool PeakLimitEnable { get; set; }
        public bool PeakAMPEnable { get; set; }

        /// <summary>
        /// RMS enable flags. SetVisible sets them from limRMS_Format by the same rules as the peak
        /// flags.
        /// </summary>
        public bool RMSAttackEnable { get; set; }
        public bool RMSKneeEnable { get; set; }
        public bool RMSratioEnable { get; set; }
        public bool RMStypeEnable { get; set; }
        public bool RMSLimitEnable { get; set; }

        /// <summary>
        /// Only the MultiDynamic branch of SetVisible sets these flags, using the channel index;
        /// other formats leave them as they were. UpdateData reads DstackEXTLimitEnable to decide
        /// whether the amp hold and release values are copied.
        /// </summary>
        public bool DstackINTLimitEnable { get; set; }
        public bool DstackEXTLimitEnable { get; set; }

        /// <summary>
        /// Peak and RMS limiter formats for this channel, read from the device model data for the
        /// header's input or output side. They select the branch taken in nearly every method
        /// below.
        /// </summary>
        private LimiterFormat limRMS_Format;
        private LimiterFormat limPeak_Format;
        /// <summary>
        /// Header of the channel being edited. Its DeviceID indexes DSPdata.arrDevice, its IOside
        /// picks the input or output formats, and SetVisible compares its chindex against the amp
        /// count.
        /// </summary>
        private DSPcore.lib.kStruct.tag_module_header moddata = new DSPcore.lib.kStruct.tag_module_header(0);
        /// <summary>
        /// Data object for the Dynamic and MultiDynamic peak formats. Only the peak format decides
        /// whether it is built, yet RMS Dynamic edits also go through it. RMS Dynamic edits
        /// therefore find it only when the peak format is Dynamic or MultiDynamic.
        /// </summary>
        private Limiter_DATA LimitData;
        /// <summary>
        /// Data objects for the Limiter4p0 peak and RMS stages. Each is built with its own
        /// LimiterType, and each is null until its format calls for it.
        /// </summary>
        private Limiter_EXP_DATA LimitExpPeakData;
        private Limiter_EXP_DATA LimitExpRMSData;
        /// <summary>
        /// Set while the view model pushes values out during construction, ChangeLimiter,
        /// UpdateData, ValueINC and ValueDEC. While it is true, ValueChange returns at once, so
        /// calls made in the middle of these steps do not write values back into the data objects.
        /// Each of these methods clears it on its way out, including on early returns.
        /// </summary>
        private bool RESupdate = true;

        /// <summary>
        /// Limits for the bound sliders and steppers. SetMinMax fills them from DynamicConstaint,
        /// then overrides some of the peak limits for the Dynamic and MultiDynamic formats.
        /// </summary>
        public int PeakThreshMin{ get; set; }
        public int PeakThreshMax { get; set; }
        public int PeakRatioMin { get; set; }
        public int PeakRatioMax { get; set; }
        public int PeakAttackMin { get; set; }
        public int PeakAttackMax { get; set; }
        public int PeakHoldMin { get; set; }
        public int PeakHoldMax { get; set; }
        public int PeakReleaseMin { get; set; }
        public int PeakReleaseMax { get; set; }
        public int PeakKneeMin { get; set; }
        public int PeakKneeMax { get; set; }
        public int RmsThreshMin { get; set; }
        public int RmsThreshMax { get; set; }
        public int RmsRatioMin { get; set; }
        public int RmsRatioMax { get; set; }
        public int RmsAttackMin { get; set; }
        public int RmsAttackMax { get; set; }
        public int RmsHoldMin { get; set; }
        public int RmsHoldMax { get; set; }
        public int RmsReleaseMin { get; set; }
        public int RmsReleaseMax { get; set; }
        public int RmsKneeMin { get; set; }
        public int RmsKneeMax { get; set; }

        /// <summary>
        /// Sets the ranges only. No header is read and no data object is built, so the data objects
        /// stay null until ChangeLimiter supplies a header.
        /// </summary>
        public LIMITview()
        {
            SetMinMax();
        }

        /// <summary>
        /// Builds the view model for one channel, in a fixed order. The formats are read first.
        /// Then the data objects for those formats are built. Then SetMinMax and SetVisible use the
        /// formats and, for Limiter4p0, the type held in the new data. RESupdate stays true for the
        /// whole setup, so ValueChange ignores any call made along the way.
        /// </summary>
        public LIMITview(DSPcore.lib.kStruct.tag_module_header hdr)
        {
            RESupdate = true;
            moddata= hdr;
            // An Input channel takes the input limiter formats from the device model; any other
            // IOside takes the output formats.
            if (hdr.IOside == IOside.Input)
            {
                limPeak_Format = DSPdata.arrDevice[moddata.DeviceID].ModelData.Input_limit_peak;
                limRMS_Format = DSPdata.arrDevice[moddata.DeviceID].ModelData.Input_limit_rms;
            }
            else
            {
                limPeak_Format = DSPdata.arrDevice[moddata.DeviceID].ModelData.Output_limit_peak;
                limRMS_Format = DSPdata.arrDevice[moddata.DeviceID].ModelData.Output_limit_rms;
            }

            // Dynamic and MultiDynamic share one Limiter_DATA, and Limiter4p0 gets its own peak
            // object. Any other peak format builds no peak data object.
            if (limPeak_Format == LimiterFormat.Dynamic || limPeak_Format == LimiterFormat.MultiDynamic)
                LimitData = new Limiter_DATA(moddata);
            else if (limPeak_Format == LimiterFormat.Limiter4p0)
                LimitExpPeakData = new Limiter_EXP_DATA(moddata, LimiterType.PEAK);

            // Only the Limiter4p0 RMS format has a separate data object. An RMS stage in the
            // Dynamic format relies on the LimitData built by the peak check above.
            if (limRMS_Format == LimiterFormat.Limiter4p0)
                LimitExpRMSData = new Limiter_EXP_DATA(moddata, LimiterType.RMS);

            SetMinMax();
            SetVisible();
            RESupdate = false;
        }

        /// <summary>
        /// Rebinds the view model to another channel header and rebuilds the data objects for the
        /// formats that the header's device and side use. Ranges are recomputed only when a format
        /// has changed. Enable flags are always recomputed, because they depend on the new data's
        /// type and the new channel index.
        /// </summary>
        public void ChangeLimiter(DSPcore.lib.kStruct.tag_module_header hdr)
        {
            RESupdate = true;
            moddata = hdr;
            // These locals first receive the new formats. The tuple swaps below move the new
            // values into the fields and leave the previous field values in the locals, ready for
            // the comparison further down.
            LimiterFormat _before_limPeak_Format = LimiterFormat.Dynamic;
            LimiterFormat _before_limRMS_Format = LimiterFormat.Dynamic;
            if (moddata.IOside == IOside.Input)
            {
                _before_limPeak_Format = DSPdata.arrDevice[moddata.DeviceID].ModelData.Input_limit_peak;
                _before_limRMS_Format = DSPdata.arrDevice[moddata.DeviceID].ModelData.Input_limit_rms;
            }
            else
            {
                _before_limPeak_Format = DSPdata.arrDevice[moddata.DeviceID].ModelData.Output_limit_peak;
                _before_limRMS_Format = DSPdata.arrDevice[moddata.DeviceID].ModelData.Output_limit_rms;
            }
            (limPeak_Format, _before_limPeak_Format) = (_before_limPeak_Format, limPeak_Format);
            (limRMS_Format, _before_limRMS_Format) = (_before_limRMS_Format, limRMS_Format);

            // The data objects are rebuilt from the new header. An object built earlier for a
            // different format stays in its field. Methods only read the object that matches the
            // current format fields.
            if (limPeak_Format == LimiterFormat.Dynamic || limPeak_Format==LimiterFormat.MultiDynamic)
                LimitData = new Limiter_DATA(moddata);
            else if (limPeak_Format == LimiterFormat.Limiter4p0)
                LimitExpPeakData = new Limiter_EXP_DATA(moddata, LimiterType.PEAK);

            if (limRMS_Format == LimiterFormat.Limiter4p0)
                LimitExpRMSData = new Limiter_EXP_DATA(moddata, LimiterType.RMS);

            // SetMinMax depends only on the two formats, so it is skipped when neither format
            // changed. Skipping it also avoids raising the range notifications again.
            if (limPeak_Format != _before_limPeak_Format || limRMS_Format != _before_limRMS_Format)
                SetMinMax();
            // SetVisible always runs: the Limiter4p0 ratio flag depends on the new data's type,
            // and the MultiDynamic INT and EXT flags depend on the new chindex.
            SetVisible();
            RESupdate = false;
        }

        /// <summary>
        /// Sets all 24 range properties, 12 for peak and 12 for RMS. Every range starts from the
        /// shared DynamicConstaint values. The peak threshold, hold and release ranges are then
        /// replaced for the Dynamic and MultiDynamic peak formats. The RMS ranges and the
        /// Limiter4p0 peak ranges keep the shared values.
        /// </summary>
        private void SetMinMax()
        {
            PeakThreshMin = DynamicConstaint.ThreshMin;
            PeakThreshMax = DynamicConstaint.ThreshMax;
            PeakRatioMin = DynamicConstaint.RatioMin;
            PeakRatioMax = DynamicConstaint.RatioMax;
            PeakAttackMin = DynamicConstaint.AttackMin;
            PeakAttackMax = DynamicConstaint.AttackMax;
            PeakHoldMin = DynamicConstaint.HoldMin;
            PeakHoldMax = DynamicConstaint.HoldMax;
            PeakReleaseMin = DynamicConstaint.ReleaseMin;
            PeakReleaseMax = DynamicConstaint.ReleaseMax;
            PeakKneeMin = DynamicConstaint.KneeMin;
            PeakKneeMax = DynamicConstaint.KneeMax;
            RmsThreshMin = DynamicConstaint.ThreshMin;
            RmsThreshMax = DynamicConstaint.ThreshMax;
            RmsRatioMin = DynamicConstaint.RatioMin;
            RmsRatioMax = DynamicConstaint.RatioMax;
            RmsAttackMin = DynamicConstaint.AttackMin;
            RmsAttackMax = DynamicConstaint.AttackMax;
            RmsHoldMin = DynamicConstaint.HoldMin;
            RmsHoldMax = DynamicConstaint.HoldMax;
            RmsReleaseMin = DynamicConstaint.ReleaseMin;
            RmsReleaseMax = DynamicConstaint.ReleaseMax;
            RmsKneeMin = DynamicConstaint.KneeMin;
            RmsKneeMax = DynamicConstaint.KneeMax;

            // Dynamic peak: threshold, hold and release each run from 0 to 100. Ratio, attack and
            // knee keep the shared limits.
            if (limPeak_Format == LimiterFormat.Dynamic)
            {
                PeakThreshMin = 0;
                PeakThreshMax = 100;
                PeakHoldMin = 0;
                PeakHoldMax = 100;
                PeakReleaseMin = 0;
                PeakReleaseMax = 100;
            }
            else if(limPeak_Format==LimiterFormat.MultiDynamic)
            {
                PeakThreshMin = -30;
                PeakThreshMax = 24;
                PeakHoldMin = 0;
                PeakHoldMax = 202;
                PeakReleaseMin = 5;
                PeakReleaseMax = 1000;
            }

            // All 24 names are notified only after every assignment, so each handler reads limits
            // that are already final.
            OnPropertyChanged("PeakThreshMin");
            OnPropertyChanged("PeakThreshMax");
            OnPropertyChanged("PeakRatioMin");
            OnPropertyChanged("PeakRatioMax");
            OnPropertyChanged("PeakAttackMin");
            OnPropertyChanged("PeakAttackMax");
            OnPropertyChanged("PeakHoldMin");
            OnPropertyChanged("PeakHoldMax");
            OnPropertyChanged("PeakReleaseMin");
            OnPropertyChanged("PeakReleaseMax");
            OnPropertyChanged("PeakKneeMin");
            OnPropertyChanged("PeakKneeMax");
            OnPropertyChanged("RmsThreshMin");
            OnPropertyChanged("RmsThreshMax");
            OnPropertyChanged("RmsRatioMin");
            OnPropertyChanged("RmsRatioMax");
            OnPropertyChanged("RmsAttackMin");
            OnPropertyChanged("RmsAttackMax");
            OnPropertyChanged("RmsHoldMin");
            OnPropertyChanged("RmsHoldMax");
            OnPropertyChanged("RmsReleaseMin");
            OnPropertyChanged("RmsReleaseMax");
            OnPropertyChanged("RmsKneeMin");
            OnPropertyChanged("RmsKneeMax");
        }

        /// <summary>
        /// Recomputes which control groups are enabled. The three panel flags are cleared first.
        /// Then the branch for the current peak format sets its flags, and then the branch for the
        /// RMS format does the same. Any flag a branch does not touch keeps its earlier value. With
        /// a format not named here, the panel flags stay cleared.
        /// </summary>
        private void SetVisible()
        {
            // Cleared first, so that only the branch for the current formats can turn a panel on.
            PeakLimitEnable = false;
            RMSLimitEnable = false;
            PeakAMPEnable = false;

            // Dynamic peak edits only threshold, hold and release, so the attack, knee, ratio and
            // type controls are disabled and the limiter panel is shown.
            if (limPeak_Format == LimiterFormat.Dynamic)
            {
                PeakAttackEnable = false;
                PeakKneeEnable = false;
                PeakRatioEnable = false;
                PeakTypeEnable = false;

                PeakLimitEnable = true;
            }
            else if(limPeak_Format == LimiterFormat.Limiter4p0)
            {
                PeakAttackEnable = false;
                PeakKneeEnable = true;
                PeakTypeEnable = true;
                if (LimitExpPeakData != null)
                {
                    if (LimitExpPeakData.type == 0 || LimitExpPeakData.type == 1)
                        PeakRatioEnable = true;
                    else
                        PeakRatioEnable = false;
                }
                PeakLimitEnable = true;
            }
            else if(limPeak_Format == LimiterFormat.MultiDynamic)
            {
                // MultiDynamic peak shows the amp panel instead of the limiter panel, and chooses
                // between the internal and external variants below.
                PeakAMPEnable = true;

                //PEAK LIMITER display일때 AMP선택시 범위확인
                DstackModel _model = new DstackModel(DSPdata.arrDevice[this.moddata.DeviceID].DeviceDetail.SubModel);

                // Channels below twice OutputAMP get the INT flag; the rest get the EXT flag. For
                // example, with an OutputAMP of 4, chindex 0 to 7 set DstackINTLimitEnable, and
                // chindex 8 and up set DstackEXTLimitEnable.
                if (moddata.chindex < _model.OutputAMP * 2)
                {
                    DstackINTLimitEnable = true;
                    DstackEXTLimitEnable = false;
                }
                else
                {
                    DstackINTLimitEnable = false;
                    DstackEXTLimitEnable = true;
                }

                OnPropertyChanged("DstackINTLimitEnable");
                OnPropertyChanged("DstackEXTLimitEnable");
            }

            // The peak flag notifications are raised for every peak format, including formats
            // whose branch left the flags unchanged.
            OnPropertyChanged("PeakAttackEnable");
            OnPropertyChanged("PeakKneeEnable");
            OnPropertyChanged("PeakTypeEnable");
            OnPropertyChanged("PeakRatioEnable");

            // The RMS flags follow the same rules. Dynamic disables attack, knee, ratio and type
            // and shows the panel. Limiter4p0 enables attack, knee and type, enables ratio only
            // for types 0 and 1, and shows the panel.
            if (limRMS_Format == LimiterFormat.Dynamic)
            {
                RMSAttackEnable = false;
                RMSKneeEnable = false;
                RMSratioEnable = false;
                RMStypeEnable = false;

                RMSLimitEnable = true;
            }
            else if(limRMS_Format == LimiterFormat.Limiter4p0)
            {
                RMSAttackEnable = true;
                RMSKneeEnable = true;
                RMStypeEnable = true;

                if (LimitExpRMSData == null)
                    return;

                if (LimitExpRMSData.type == 0 || LimitExpRMSData.type == 1)
                    RMSratioEnable = true;
                else
                    RMSratioEnable = false;
                RMSLimitEnable = true;
            }

            OnPropertyChanged("RMSAttackEnable");
            OnPropertyChanged("RMSKneeEnable");
            OnPropertyChanged("RMStypeEnable");
            OnPropertyChanged("RMSratioEnable");

            // The panel flags are notified last, after both branches have had their chance to set
            // them.
            OnPropertyChanged("PeakLimitEnable");
            OnPropertyChanged("RMSLimitEnable");
            OnPropertyChanged("PeakAMPEnable");

        }

        /// <summary>
        /// Maps LimitData.peakHold and peakDecay to the slow, normal and fast radio flags, where 0
        /// is slow, 1 is normal and 2 is fast. Any other value leaves the three flags as they were,
        /// but the notifications still fire. UpdateData calls this only for the MultiDynamic
        /// format.
        /// </summary>
        private void UpdateAmpRadio()
        {
            if (LimitData == null)
                return;

            // For example, a peakHold of 1 sets only AmpHoldNormal, and a peakHold of 5 changes
            // none of the three flags.
            if (LimitData.peakHold == 0)
            {
                AmpHoldSlow = true;
                AmpHoldNormal = false;
                AmpHoldFast = false;
            }
            else if(LimitData.peakHold == 1)
            {
                AmpHoldSlow = false;
                AmpHoldNormal = true;
                AmpHoldFast = false;
            }
            else if(LimitData.peakHold == 2)
            {
                AmpHoldSlow = false;
                AmpHoldNormal = false;
                AmpHoldFast = true;
            }

            OnPropertyChanged("AmpHoldSlow");
            OnPropertyChanged("AmpHoldNormal");
            OnPropertyChanged("AmpHoldFast");

            if (LimitData.peakDecay == 0)
            {
                AmpReleaseSlow = true;
                AmpReleaseNormal = false;
                AmpReleaseFast = false;
            }
            else if (LimitData.peakDecay == 1)
            {
                AmpReleaseSlow = false;
                AmpReleaseNormal = true;
                AmpReleaseFast = false;
            }
            else if (LimitData.peakDecay == 2)
            {
                AmpReleaseSlow = false;
                AmpReleaseNormal = false;
                AmpReleaseFast = true;
            }

            OnPropertyChanged("AmpReleaseSlow");
            OnPropertyChanged("AmpReleaseNormal");
            OnPropertyChanged("AmpReleaseFast");
        }

        /// <summary>
        /// Copies the current data object values into the numeric and string properties and
        /// notifies the view. limPeak_Format chooses the peak branch, and limRMS_Format chooses
        /// whether the Limiter4p0 RMS branch runs. In the Dynamic format, the peak branch also
        /// fills the RMS values from LimitData. Each early return clears RESupdate first, so later
        /// ValueChange calls are not blocked.
        /// </summary>
        public void UpdateData()
        {
            RESupdate = true;
            // Starts as off. Dynamic and MultiDynamic set it from LimitData.LimiterBypass. The
            // Limiter4p0 peak and RMS branches can only clear it, and only when their bypass is
            // Off. So the limiter shows as on if either Limiter4p0 stage is Off: a peak bypass of
            // On with an RMS bypass of Off gives limit_on.
            bool off = true;
            if (limPeak_Format == LimiterFormat.Dynamic)
            {
                if (LimitData == null)
                {
                    RESupdate = false;
                    return;
                }
                // Only kBYPASS.On counts as off here. Any other bypass value, Effect included,
                // shows the limiter as on.
                if (LimitData.LimiterBypass == kBYPASS.On)
                    off = true;
                else
                    off = false;

                // The Dynamic format keeps its peak and RMS values in the one LimitData object, so
                // both sets are copied here. rmsTC becomes RMSHold.
                PeakThresh = LimitData.peakThresh;
                PeakHold = LimitData.peakHold;
                PeakDecay = LimitData.peakDecay;
                
                RMSthresh = LimitData.rmsThresh;
                RMSHold = LimitData.rmsTC;
                RMSDecay = LimitData.rmsDecay;

                OnPropertyChanged("PeakThresh");
                OnPropertyChanged("PeakHold");
                OnPropertyChanged("PeakDecay");
                OnPropertyChanged("RMSthresh");
                OnPropertyChanged("RMSHold");
                OnPropertyChanged("RMSDecay");

                // The display strings come from the data object's own _str properties, not from
                // ToString on the numbers.
                bPeakThresh = LimitData.peakThresh_str;
                bPeakHold = LimitData.peakHold_str;
                bPeakDecay = LimitData.peakDecay_str;
                
                bRMSthresh = LimitData.rmsThresh_str;
                bRMSHold = LimitData.rmsTC_str;
                bRMSDecay = LimitData.rmsDecay_str;

                OnPropertyChanged("bPeakThresh");
                OnPropertyChanged("bPeakHold");
                OnPropertyChanged("bPeakDecay");

                OnPropertyChanged("bRMSthresh");
                OnPropertyChanged("bRMSHold");
                OnPropertyChanged("bRMSDecay");
            }
            else if(limPeak_Format == LimiterFormat.Limiter4p0)
            {
                // Without a peak data object, the method ends here, before any RMS or bypass
                // refresh.
                if (LimitExpPeakData == null)
                {
                    RESupdate = false;
                    return;
                }

                // Only an explicit Off clears the flag; any other value leaves it at whatever the
                // earlier steps gave.
                if (LimitExpPeakData.bypass == kBYPASS.Off)
                    off = false;

                PeakThresh = LimitExpPeakData.Threshold;
                PeakRatio = LimitExpPeakData.UserRatio;
                PeakAttack = LimitExpPeakData.attack;
                PeakHold = LimitExpPeakData.hold;
                PeakDecay = LimitExpPeakData.release;
                PeakKnee = LimitExpPeakData.knee;
                PeakType = LimitExpPeakData.type;

                OnPropertyChanged("PeakThresh");
                OnPropertyChanged("PeakAttack");
                OnPropertyChanged("PeakRatio");
                OnPropertyChanged("PeakHold");
                OnPropertyChanged("PeakDecay");
                OnPropertyChanged("PeakKnee");
                OnPropertyChanged("PeakType");

                bPeakThresh = LimitExpPeakData.Threshold.ToString();
                // The Limiter4p0 strings are plain ToString values, with a ':1' suffix on the
                // ratio. A UserRatio of 4 shows as 4:1.
                bPeakRatio = LimitExpPeakData.UserRatio.ToString() + ":1";
                bPeakAttack = LimitExpPeakData.attack.ToString();
                bPeakHold = LimitExpPeakData.hold.ToString();
                bPeakDecay = LimitExpPeakData.release.ToString();
                bPeakKnee = LimitExpPeakData.knee.ToString();

                OnPropertyChanged("bPeakThresh");
                OnPropertyChanged("bPeakRatio");
                OnPropertyChanged("bPeakAttack");
                OnPropertyChanged("bPeakHold");
                OnPropertyChanged("bPeakDecay");
                OnPropertyChanged("bPeakKnee");
            }
            else if(limPeak_Format==LimiterFormat.MultiDynamic)
            {
                if (LimitData == null)
                {
                    RESupdate = false;
                    return;
                }

                // Refreshes the amp hold and release radio flags from LimitData before the
                // threshold and bypass are read.
                UpdateAmpRadio();

                if (LimitData.LimiterBypass == kBYPASS.On)
                    off = true;
                else
                    off = false;

                PeakThresh = LimitData.peakThresh;
                OnPropertyChanged("PeakThresh");
                bPeakThresh = LimitData.peakThresh_str;
                OnPropertyChanged("bPeakThresh");

                // Hold and release are copied only for channels that SetVisible placed on the
                // external variant; internal channels keep their previous values. This relies on
                // SetVisible having run for the current header, which the constructor and
                // ChangeLimiter both do before any refresh.
                if(DstackEXTLimitEnable)
                {
                    PeakHold = LimitData.peakHold;
                    PeakDecay = LimitData.peakDecay;

                    OnPropertyChanged("PeakHold");
                    OnPropertyChanged("PeakDecay");

                    bPeakHold = LimitData.peakHold.ToString();
                    bPeakDecay = LimitData.peakDecay.ToString();

                    OnPropertyChanged("bPeakHold");
                    OnPropertyChanged("bPeakDecay");
                }
            }

            // The Limiter4p0 RMS stage is refreshed from its own data object, whatever the peak
            // format. A missing object ends the method before the bypass text is updated.
            if (limRMS_Format == LimiterFormat.Limiter4p0)
            {
                if (LimitExpRMSData == null)
                {
                    RESupdate = false;
                    return;
                }

                // As with the peak stage, an RMS bypass of Off marks the limiter as on, even when
                // the peak stage said off.
                if (LimitExpRMSData.bypass == kBYPASS.Off)
                    off = false;

                RMSthresh = LimitExpRMSData.Threshold;
                RMSratio = LimitExpRMSData.UserRatio;
                RMSattack = LimitExpRMSData.attack;
                RMSHold = LimitExpRMSData.hold;
                RMSDecay = LimitExpRMSData.release;
                RMSknee = LimitExpRMSData.knee;
                RMStype = LimitExpRMSData.type;

                OnPropertyChanged("RMSthresh");
                OnPropertyChanged("RMSratio");
                OnPropertyChanged("RMSHold");
                OnPropertyChanged("RMSDecay");
                OnPropertyChanged("RMSattack");
                OnPropertyChanged("RMSknee");
                OnPropertyChanged("RMStype");

                bRMSthresh = LimitExpRMSData.Threshold.ToString();
                bRMSratio = LimitExpRMSData.UserRatio.ToString() + ":1";
                bRMSattack = LimitExpRMSData.attack.ToString();
                bRMSHold = LimitExpRMSData.hold.ToString();
                bRMSDecay = LimitExpRMSData.release.ToString();
                bRMSknee = LimitExpRMSData.knee.ToString();

                OnPropertyChanged("bRMSthresh");
                OnPropertyChanged("bRMSratio");
                OnPropertyChanged("bRMSattack");
                OnPropertyChanged("bRMSHold");
                OnPropertyChanged("bRMSDecay");
                OnPropertyChanged("bRMSknee");
            }

            // Turns the combined flag into the bypass text key the view binds to.
            if (off)
                bLimitBypass = @"limit_off";
            else
                bLimitBypass = @"limit_on";

            OnPropertyChanged("bLimitBypass");

            RESupdate = false;
        }

        /// <summary>
        /// Writes a value from a control into the data object for the given stage and format, then
        /// refreshes only the matching display string. The value is cast toward zero, so 12.7
        /// stores 12 and -3.7 stores -3. Each command returns after its own update. A command that
        /// a format does not offer, such as Ratio for Dynamic, does nothing.
        /// </summary>
        public void ValueChange(Limiter_CMD cmd, LimiterType limType, double val)
        {
            // Ignores calls made while values are being pushed out, so a value that is only being
            // displayed is not written back.
            if (RESupdate) return;

            if(limType == LimiterType.PEAK)
            {
                if (limPeak_Format == LimiterFormat.Dynamic)
                {
                    if (LimitData == null)
                        return;

                    if(cmd == Limiter_CMD.Thresh)
                    {
                        LimitData.peakThresh = (short)val;
                        // The display string is read back from the data object after the write, so
                        // it shows what the object holds.
                        bPeakThresh = LimitData.peakThresh_str;
                        OnPropertyChanged("bPeakThresh");
                        return;
                    }
                    if (cmd == Limiter_CMD.Hold)
                    {
                        LimitData.peakHold = (UInt16)val;
                        bPeakHold = LimitData.peakHold_str;
                        OnPropertyChanged("bPeakHold");
                        return;
                    }
                    if (cmd == Limiter_CMD.Release)
                    {
                        LimitData.peakDecay = (UInt16)val;
                        bPeakDecay = LimitData.peakDecay_str;
                        OnPropertyChanged("bPeakDecay");
                        return;
                    }
                }
                else if (limPeak_Format == LimiterFormat.Limiter4p0)
                {
                    // Each stage and format returns quietly when its data object has not been
                    // built.
                    if (LimitExpPeakData == null)
                        return;

                    if (cmd == Limiter_CMD.Thresh)
                    {
                        LimitExpPeakData.Threshold = (short)val;
                        bPeakThresh = LimitExpPeakData.Threshold.ToString();
                        OnPropertyChanged("bPeakThresh");
                        return;
                    }
                    if (cmd == Limiter_CMD.Ratio)
                    {
                        // The ratio is stored as a whole number and shown with ':1'. A control
                        // value of 2.5 stores 2 and shows as 2:1.
                        LimitExpPeakData.UserRatio = (UInt16)val;
                        bPeakRatio = LimitExpPeakData.UserRatio.ToString() + ":1";
                        OnPropertyChanged("bPeakRatio");
                        return;
                    }
                    if (cmd == Limiter_CMD.Attack)
                    {
                        LimitExpPeakData.attack = (UInt16)val;
                        bPeakAttack = LimitExpPeakData.attack.ToString();
                        OnPropertyChanged("bPeakAttack");
                        return;
                    }
                    if (cmd == Limiter_CMD.Hold)
                    {
                        LimitExpPeakData.hold = (UInt16)val;
                        bPeakHold = LimitExpPeakData.hold.ToString();
                        OnPropertyChanged("bPeakHold");
                        return;
                    }
                    if (cmd == Limiter_CMD.Release)
                    {
                        LimitExpPeakData.release = (UInt16)val;
                        bPeakDecay = LimitExpPeakData.release.ToString();
                        OnPropertyChanged("bPeakDecay");
                        return;
                    }
                    if (cmd == Limiter_CMD.Knee)
                    {
                        LimitExpPeakData.knee = (UInt16)val;
                        bPeakKnee = LimitExpPeakData.knee.ToString();
                        OnPropertyChanged("bPeakKnee");
                        return;
                    }
                }
                else if (limPeak_Format == LimiterFormat.MultiDynamic)
                {
                    if (LimitData == null)
                        return;

                    if (cmd == Limiter_CMD.Thresh)
                    {
                        LimitData.peakThresh = (short)val;
                        bPeakThresh = LimitData.peakThresh_str;
                        OnPropertyChanged("bPeakThresh");
                        return;
                    }
                    if (cmd == Limiter_CMD.Hold)
                    {
                        LimitData.peakHold = (UInt16)val;
                        // MultiDynamic shows hold and release as raw numbers, where the Dynamic
                        // branch uses the object's formatted strings.
                        bPeakHold = LimitData.peakHold.ToString();
                        OnPropertyChanged("bPeakHold");
                        return;
                    }
                    if (cmd == Limiter_CMD.Release)
                    {
                        LimitData.peakDecay = (UInt16)val;
                        bPeakDecay = LimitData.peakDecay.ToString();
                        OnPropertyChanged("bPeakDecay");
                        return;
                    }
                }
            }
            else if(limType == LimiterType.RMS)
            {
                if(limRMS_Format == LimiterFormat.Dynamic)
                {
                    if (LimitData == null)
                        return;

                    if (cmd == Limiter_CMD.Thresh)
                    {
                        LimitData.rmsThresh = (short)val;
                        bRMSthresh = LimitData.rmsThresh_str;
                        OnPropertyChanged("bRMSthresh");
                        return;
                    }
                    // Dynamic RMS has a single time constant, rmsTC. Attack and Hold commands both
                    // write it and update bRMSHold.
                    if (cmd == Limiter_CMD.Attack || cmd == Limiter_CMD.Hold)
                    {
                        LimitData.rmsTC = (UInt16)val;
                        bRMSHold = LimitData.rmsTC_str;
                        OnPropertyChanged("bRMSHold");
                        return;
                    }
                    if (cmd == Limiter_CMD.Release)
                    {
                        LimitData.rmsDecay = (UInt16)val;
                        bRMSDecay = LimitData.rmsDecay_str;
                        OnPropertyChanged("bRMSDecay");
                        return;
                    }
                }
                else if(limRMS_Format == LimiterFormat.Limiter4p0)
                {
                    // Limiter4p0 RMS mirrors the Limiter4p0 peak branch, writing to the RMS object
                    // and the RMS strings.
                    if (LimitExpRMSData == null)
                        return;

                    if (cmd == Limiter_CMD.Thresh)
                    {
                        LimitExpRMSData.Threshold = (short)val;
                        bRMSthresh = LimitExpRMSData.Threshold.ToString();
                        OnPropertyChanged("bRMSthresh");
                        return;
                    }
                    if (cmd == Limiter_CMD.Ratio)
                    {
                        LimitExpRMSData.UserRatio = (UInt16)val;
                        bRMSratio = LimitExpRMSData.UserRatio.ToString() + ":1";
                        OnPropertyChanged("bRMSratio");
                        return;
                    }
                    if (cmd == Limiter_CMD.Attack)
                    {
                        LimitExpRMSData.attack = (UInt16)val;
                        bRMSattack = LimitExpRMSData.attack.ToString();
                        OnPropertyChanged("bRMSattack");
                        return;
                    }
                    if (cmd == Limiter_CMD.Hold)
                    {
                        LimitExpRMSData.hold = (UInt16)val;
                        bRMSHold = LimitExpRMSData.hold.ToString();
                        OnPropertyChanged("bRMSHold");
                        return;
                    }
                    if (cmd == Limiter_CMD.Release)
                    {
                        LimitExpRMSData.release = (UInt16)val;
                        bRMSDecay = LimitExpRMSData.release.ToString();
                        OnPropertyChanged("bRMSDecay");
                        return;
                    }
                    if (cmd == Limiter_CMD.Knee)
                    {
                        LimitExpRMSData.knee = (UInt16)val;
                        bRMSknee = LimitExpRMSData.knee.ToString();
                        OnPropertyChanged("bRMSknee");
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Steps one setting up through the data object's INC method, then copies the stepped
        /// number and its string back and notifies both. The data object decides the step size and
        /// any limits. RESupdate stays true until the end, so ValueChange ignores calls made before
        /// the step has finished.
        /// </summary>
        public void ValueINC(Limiter_CMD cmd, LimiterType limType)
        {
            RESupdate = true;
            if (limType == LimiterType.PEAK)
            {
                // Dynamic and MultiDynamic peak share LimitData and its INC overload that takes a
                // type and a command. Limiter4p0 uses the DynamicsCMD overload on its own object.
                if (limPeak_Format == LimiterFormat.Dynamic || limPeak_Format == LimiterFormat.MultiDynamic)
                {
                    if (LimitData == null)
                    {
                        RESupdate = false;
                        return;
                    }

                    if (cmd == Limiter_CMD.Thresh)
                    {
                        // The new value is read back from the object after INC, so the property
                        // shows the clamped or stepped result rather than a value computed here.
                        LimitData.INC(LimiterType.PEAK, Limiter_CMD.Thresh);
                        PeakThresh = LimitData.peakThresh;
                        bPeakThresh = LimitData.peakThresh_str;
                        OnPropertyChanged("PeakThresh");
                        OnPropertyChanged("bPeakThresh");
                    }
                    else if (cmd == Limiter_CMD.Hold)
                    {
                        LimitData.INC(LimiterType.PEAK, Limiter_CMD.Hold);
                        PeakHold = LimitData.peakHold;
                        bPeakHold = LimitData.peakHold_str;
                        OnPropertyChanged("PeakHold");
                        OnPropertyChanged("bPeakHold");
                    }
                    else if (cmd == Limiter_CMD.Release)
                    {
                        LimitData.INC(LimiterType.PEAK, Limiter_CMD.Release);
                        PeakDecay = LimitData.peakDecay;
                        bPeakDecay = LimitData.peakDecay_str;
                        OnPropertyChanged("PeakDecay");
                        OnPropertyChanged("bPeakDecay");
                    }
                }
                else if (limPeak_Format == LimiterFormat.Limiter4p0)
                {
                    if (LimitExpPeakData == null)
                    {
                        RESupdate = false;
                        return;
                    }

                    if (cmd == Limiter_CMD.Thresh)
                    {
                        LimitExpPeakData.INC(DynamicsCMD.THRESH);
                        PeakThresh = LimitExpPeakData.Threshold;
                        bPeakThresh = LimitExpPeakData.Threshold.ToString();
                        OnPropertyChanged("PeakThresh");
                        OnPropertyChanged("bPeakThresh");
                    }
                    else if (cmd == Limiter_CMD.Ratio)
                    {
                        LimitExpPeakData.INC(DynamicsCMD.RATIO);
                        PeakRatio = LimitExpPeakData.UserRatio;
                        bPeakRatio = LimitExpPeakData.UserRatio.ToString() + ":1";
                        OnPropertyChanged("PeakRatio");
                        OnPropertyChanged("bPeakRatio");
                    }
                    else if (cmd == Limiter_CMD.Attack)
                    {
                        LimitExpPeakData.INC(DynamicsCMD.ATTACK);
                        PeakAttack = LimitExpPeakData.attack;
                        bPeakAttack = LimitExpPeakData.attack.ToString();
                        OnPropertyChanged("PeakAttack");
                        OnPropertyChanged("bPeakAttack");
                    }
                    else if (cmd == Limiter_CMD.Hold)
                    {
                        LimitExpPeakData.INC(DynamicsCMD.HOLD);
                        PeakHold = LimitExpPeakData.hold;
                        bPeakHold = LimitExpPeakData.hold.ToString();
                        OnPropertyChanged("PeakHold");
                        OnPropertyChanged("bPeakHold");
                    }
                    else if (cmd == Limiter_CMD.Release)
                    {
                        LimitExpPeakData.INC(DynamicsCMD.RELEASE);
                        PeakDecay = LimitExpPeakData.release;
                        bPeakDecay = LimitExpPeakData.release.ToString();
                        OnPropertyChanged("PeakDecay");
                        OnPropertyChanged("bPeakDecay");
                    }
                    else if (cmd == Limiter_CMD.Knee)
                    {
                        LimitExpPeakData.INC(DynamicsCMD.KNEE);
                        PeakKnee = LimitExpPeakData.knee;
                        bPeakKnee = LimitExpPeakData.knee.ToString();
                        OnPropertyChanged("PeakKnee");
                        OnPropertyChanged("bPeakKnee");
                    }
                }
            }
            else if (limType == LimiterType.RMS)
            {
                // An RMS stage in the Dynamic format steps LimitData's RMS fields. This needs
                // LimitData, which exists only when the peak format is Dynamic or MultiDynamic.
                if (limRMS_Format == LimiterFormat.Dynamic)
                {
                    if (LimitData == null)
                    {
                        RESupdate = false;
                        return;
                    }

                    if (cmd == Limiter_CMD.Thresh)
                    {
                        LimitData.INC(LimiterType.RMS, Limiter_CMD.Thresh);
                        RMSthresh = LimitData.rmsThresh;
                        bRMSthresh = LimitData.rmsThresh_str;
                        OnPropertyChanged("RMSthresh");
                        OnPropertyChanged("bRMSthresh");
                    }
                    else if (cmd == Limiter_CMD.Hold)
                    {
                        LimitData.INC(LimiterType.RMS, Limiter_CMD.Hold);
                        RMSHold = LimitData.rmsTC;
                        bRMSHold = LimitData.rmsTC_str;
                        OnPropertyChanged("RMSHold");
                        OnPropertyChanged("bRMSHold");
                    }
                    else if (cmd == Limiter_CMD.Release)
                    {
                        LimitData.INC(LimiterType.RMS, Limiter_CMD.Release);
                        RMSDecay = LimitData.rmsDecay;
                        bRMSDecay = LimitData.rmsDecay_str;
                        OnPropertyChanged("RMSDecay");
                        OnPropertyChanged("bRMSDecay");
                    }
                    // After an RMS Dynamic step, the whole view is refreshed through UpdateData.
                    // UpdateData clears RESupdate when it ends, which is before the clear at the
                    // end of this method.
                    UpdateData();
                }
                else if (limRMS_Format == LimiterFormat.Limiter4p0)
                {
                    if (LimitExpRMSData == null)
                    {
                        RESupdate = false;
                        return;
                    }

                    if (cmd == Limiter_CMD.Thresh)
                    {
                        LimitExpRMSData.INC(DynamicsCMD.THRESH);
                        RMSthresh = LimitExpRMSData.Threshold;
                        bRMSthresh = LimitExpRMSData.Threshold.ToString();
                        OnPropertyChanged("RMSthresh");
                        OnPropertyChanged("bRMSthresh");
                    }
                    else if (cmd == Limiter_CMD.Ratio)
                    {
                        LimitExpRMSData.INC(DynamicsCMD.RATIO);
                        RMSratio = LimitExpRMSData.UserRatio;
                        bRMSratio = LimitExpRMSData.UserRatio.ToString() + ":1";
                        OnPropertyChanged("RMSratio");
                        OnPropertyChanged("bRMSratio");
                    }
                    else if (cmd == Limiter_CMD.Attack)
                    {
                        LimitExpRMSData.INC(DynamicsCMD.ATTACK);
                        RMSattack = LimitExpRMSData.attack;
                        bRMSattack = LimitExpRMSData.attack.ToString();
                        OnPropertyChanged("RMSattack");
                        OnPropertyChanged("bRMSattack");
                    }
                    else if (cmd == Limiter_CMD.Hold)
                    {
                        LimitExpRMSData.INC(DynamicsCMD.HOLD);
                        RMSHold = LimitExpRMSData.hold;
                        bRMSHold = LimitExpRMSData.hold.ToString();
                        OnPropertyChanged("RMSHold");
                        OnPropertyChanged("bRMSHold");
                    }
                    else if (cmd == Limiter_CMD.Release)
                    {
                        LimitExpRMSData.INC(DynamicsCMD.RELEASE);
                        RMSDecay = LimitExpRMSData.release;
                        bRMSDecay = LimitExpRMSData.release.ToString();
                        OnPropertyChanged("RMSDecay");
                        OnPropertyChanged("bRMSDecay");
                    }
                    else if (cmd == Limiter_CMD.Knee)
                    {
                        LimitExpRMSData.INC(DynamicsCMD.KNEE);
                        RMSknee = LimitExpRMSData.knee;
                        bRMSknee = LimitExpRMSData.knee.ToString();
                        OnPropertyChanged("RMSknee");
                        OnPropertyChanged("bRMSknee");
                    }
                }
            }
            // Cleared on every path that reaches the end, including commands that matched no
            // branch.
            RESupdate = false;
            return;

        }

        /// <summary>
        /// Steps one setting down through the data object's DEC method. It mirrors ValueINC: the
        /// same RESupdate handling, the same branches, and the same full refresh for RMS Dynamic.
        /// </summary>
        public void ValueDEC(Limiter_CMD cmd, LimiterType limType)
        {
            RESupdate = true;
            if (limType == LimiterType.PEAK)
            {
                if (limPeak_Format == LimiterFormat.Dynamic || limPeak_Format == LimiterFormat.MultiDynamic)
                {
                    if (LimitData == null)
                    {
                        RESupdate = false;
                        return;
                    }

                    if (cmd == Limiter_CMD.Thresh)
                    {
                        // The new value is read back from the object after DEC, so the property
                        // shows what the object actually holds after the step.
                        LimitData.DEC(LimiterType.PEAK, Limiter_CMD.Thresh);
                        PeakThresh = LimitData.peakThresh;
                        bPeakThresh = LimitData.peakThresh_str;
                        OnPropertyChanged("PeakThresh");
                        OnPropertyChanged("bPeakThresh");
                    }
                    else if (cmd == Limiter_CMD.Hold)
                    {
                        LimitData.DEC(LimiterType.PEAK, Limiter_CMD.Hold);
                        PeakHold = LimitData.peakHold;
                        bPeakHold = LimitData.peakHold_str;
                        OnPropertyChanged("PeakHold");
                        OnPropertyChanged("bPeakHold");
                    }
                    else if (cmd == Limiter_CMD.Release)
                    {
                        LimitData.DEC(LimiterType.PEAK, Limiter_CMD.Release);
                        PeakDecay = LimitData.peakDecay;
                        bPeakDecay = LimitData.peakDecay_str;
                        OnPropertyChanged("PeakDecay");
                        OnPropertyChanged("bPeakDecay");
                    }
                }
                else if (limPeak_Format == LimiterFormat.Limiter4p0)
                {
                    if (LimitExpPeakData == null)
                    {
                        RESupdate = false;
                        return;
                    }

                    if (cmd == Limiter_CMD.Thresh)
                    {
                        LimitExpPeakData.DEC(DynamicsCMD.THRESH);
                        PeakThresh = LimitExpPeakData.Threshold;
                        bPeakThresh = LimitExpPeakData.Threshold.ToString();
                        OnPropertyChanged("PeakThresh");
                        OnPropertyChanged("bPeakThresh");
                    }
                    else if (cmd == Limiter_CMD.Ratio)
                    {
                        LimitExpPeakData.DEC(DynamicsCMD.RATIO);
                        PeakRatio = LimitExpPeakData.UserRatio;
                        bPeakRatio = LimitExpPeakData.UserRatio.ToString() + ":1";
                        OnPropertyChanged("PeakRatio");
                        OnPropertyChanged("bPeakRatio");
                    }
                    else if (cmd == Limiter_CMD.Attack)
                    {
                        LimitExpPeakData.DEC(DynamicsCMD.ATTACK);
                        PeakAttack = LimitExpPeakData.attack;
                        bPeakAttack = LimitExpPeakData.attack.ToString();
                        OnPropertyChanged("PeakAttack");
                        OnPropertyChanged("bPeakAttack");
                    }
                    else if (cmd == Limiter_CMD.Hold)
                    {
                        LimitExpPeakData.DEC(DynamicsCMD.HOLD);
                        PeakHold = LimitExpPeakData.hold;
                        bPeakHold = LimitExpPeakData.hold.ToString();
                        OnPropertyChanged("PeakHold");
                        OnPropertyChanged("bPeakHold");
                    }
                    else if (cmd == Limiter_CMD.Release)
                    {
                        LimitExpPeakData.DEC(DynamicsCMD.RELEASE);
                        PeakDecay = LimitExpPeakData.release;
                        bPeakDecay = LimitExpPeakData.release.ToString();
                        OnPropertyChanged("PeakDecay");
                        OnPropertyChanged("bPeakDecay");
                    }
                    else if (cmd == Limiter_CMD.Knee)
                    {
                        LimitExpPeakData.DEC(DynamicsCMD.KNEE);
                        PeakKnee = LimitExpPeakData.knee;
                        bPeakKnee = LimitExpPeakData.knee.ToString();
                        OnPropertyChanged("PeakKnee");
                        OnPropertyChanged("bPeakKnee");
                    }
                }
            }
            else if (limType == LimiterType.RMS)
            {
                if (limRMS_Format == LimiterFormat.Dynamic)
                {
                    if (LimitData == null)
                    {
                        RESupdate = false;
                        return;
                    }

                    if (cmd == Limiter_CMD.Thresh)
                    {
                        LimitData.DEC(LimiterType.RMS, Limiter_CMD.Thresh);
                        RMSthresh = LimitData.rmsThresh;
                        bRMSthresh = LimitData.rmsThresh_str;
                        OnPropertyChanged("RMSthresh");
                        OnPropertyChanged("bRMSthresh");
                    }
                    else if (cmd == Limiter_CMD.Hold)
                    {
                        LimitData.DEC(LimiterType.RMS, Limiter_CMD.Hold);
                        RMSHold = LimitData.rmsTC;
                        bRMSHold = LimitData.rmsTC_str;
                        OnPropertyChanged("RMSHold");
                        OnPropertyChanged("bRMSHold");
                    }
                    else if (cmd == Limiter_CMD.Release)
                    {
                        LimitData.DEC(LimiterType.RMS, Limiter_CMD.Release);
                        RMSDecay = LimitData.rmsDecay;
                        bRMSDecay = LimitData.rmsDecay_str;
                        OnPropertyChanged("RMSDecay");
                        OnPropertyChanged("bRMSDecay");
                    }
                    // As in ValueINC, the RMS Dynamic branch ends with a full UpdateData refresh.
                    UpdateData();
                }
                else if (limRMS_Format == LimiterFormat.Limiter4p0)
                {
                    if (LimitExpRMSData == null)
                    {
                        RESupdate = false;
                        return;
                    }
                    if (cmd == Limiter_CMD.Thresh)
                    {
                        LimitExpRMSData.DEC(DynamicsCMD.THRESH);
                        RMSthresh = LimitExpRMSData.Threshold;
                        bRMSthresh = LimitExpRMSData.Threshold.ToString();
                        OnPropertyChanged("RMSthresh");
                        OnPropertyChanged("bRMSthresh");
                    }
                    else if (cmd == Limiter_CMD.Ratio)
                    {
                        LimitExpRMSData.DEC(DynamicsCMD.RATIO);
                        RMSratio = LimitExpRMSData.UserRatio;
                        bRMSratio = LimitExpRMSData.UserRatio.ToString() + ":1";
                        OnPropertyChanged("RMSratio");
                        OnPropertyChanged("bRMSratio");
                    }
                    else if (cmd == Limiter_CMD.Attack)
                    {
                        LimitExpRMSData.DEC(DynamicsCMD.ATTACK);
                        RMSattack = LimitExpRMSData.attack;
                        bRMSattack = LimitExpRMSData.attack.ToString();
                        OnPropertyChanged("RMSattack");
                        OnPropertyChanged("bRMSattack");
                    }
                    else if (cmd == Limiter_CMD.Hold)
                    {
                        LimitExpRMSData.DEC(DynamicsCMD.HOLD);
                        RMSHold = LimitExpRMSData.hold;
                        bRMSHold = LimitExpRMSData.hold.ToString();
                        OnPropertyChanged("RMSHold");
                        OnPropertyChanged("bRMSHold");
                    }
                    else if (cmd == Limiter_CMD.Release)
                    {
                        LimitExpRMSData.DEC(DynamicsCMD.RELEASE);
                        RMSDecay = LimitExpRMSData.release;
                        bRMSDecay = LimitExpRMSData.release.ToString();
                        OnPropertyChanged("RMSDecay");
                        OnPropertyChanged("bRMSDecay");
                    }
                    else if (cmd == Limiter_CMD.Knee)
                    {
                        LimitExpRMSData.DEC(DynamicsCMD.KNEE);
                        RMSknee = LimitExpRMSData.knee;
                        bRMSknee = LimitExpRMSData.knee.ToString();
                        OnPropertyChanged("RMSknee");
                        OnPropertyChanged("bRMSknee");
                    }
                }
            }
            // Cleared on every path that reaches the end, including commands that matched no
            // branch.
            RESupdate = false;
            return;
        }

        /// <summary>
        /// Sets the Limiter4p0 type of the given stage, then recomputes the enable flags and
        /// refreshes all values, because the ratio control's enable state depends on the type. With
        /// a format other than Limiter4p0, the type is ignored but the refresh still runs.
        /// </summary>
        public void LimitTypeChange(int type, LimiterType limType)
        {
            if (limType == LimiterType.PEAK)
            {
                if (limPeak_Format == LimiterFormat.Limiter4p0)
                {
                    if (LimitExpPeakData!=null)
                    {
                        if(LimitExpPeakData.type != type)
                        {
                            // The int is narrowed to a byte. In the default unchecked context,
                            // values above 255 wrap, so 257 would store 1.
                            LimitExpPeakData.type = (byte)type;
                        }
                    }
                }
            }

            if (limType == LimiterType.RMS)
            {
                if (limRMS_Format == LimiterFormat.Limiter4p0)
                {
                    if(LimitExpRMSData!=null)
                    {
                        if(LimitExpRMSData.type != type)
                        {
                            LimitExpRMSData.type = (byte)type;
                        }
                    }
                }
            }

            // SetVisible runs first, so the flags are current for the UpdateData refresh that
            // follows.
            SetVisible();
            UpdateData();
        }

        /// <summary>
        /// Sets the bypass of one data object to kBYPASS.Effect, then refreshes. The checks run in
        /// order. A Dynamic format on either stage, or a MultiDynamic peak, means only LimitData
        /// changes. The RMS Limiter4p0 object is reached only when the peak format is none of
        /// Dynamic, MultiDynamic or Limiter4p0.
        /// </summary>
        public void LimitBypass()
        {
            if (limPeak_Format == LimiterFormat.Dynamic || limRMS_Format==LimiterFormat.Dynamic || limPeak_Format == LimiterFormat.MultiDynamic)
            {
                if (LimitData != null)
                {
                    LimitData.LimiterBypass = kBYPASS.Effect;
                }
            }
            else if (limPeak_Format == LimiterFormat.Limiter4p0)
            {
                if (limPeak_Format == LimiterFormat.Limiter4p0)
                {
                    if (LimitExpPeakData != null)
                    {
                        LimitExpPeakData.bypass = kBYPASS.Effect;
                    }
                }
            }
            else if(limRMS_Format==LimiterFormat.Limiter4p0)
            {
                if (limRMS_Format == LimiterFormat.Limiter4p0)
                {
                    if(LimitExpRMSData!= null)
                    {
                        LimitExpRMSData.bypass = kBYPASS.Effect;
                    }
                }
            }

            // UpdateData turns the new bypass value into the bypass text. For LimitData, Effect
            // shows as on, because only On counts as off. For Limiter4p0, the text stays limit_off
            // unless some Limiter4p0 stage's bypass is Off, because only Off clears the flag
            // there.
            UpdateData();
        }
        /// <summary>
        /// Stores an amp hold or release choice from the radio buttons straight into LimitData.
        /// Nothing is notified here, so the radio flags and the strings change only on the next
        /// UpdateData.
        /// </summary>
        public void AmpLimitChange(Limiter_CMD cmd, LimiterType limType, byte val)
        {
            if (LimitData == null)
                return;

            if (cmd == Limiter_CMD.Hold)
            {
                // A value of 0, 1 or 2 becomes the slow, normal or fast flag that UpdateAmpRadio
                // sets on the next refresh.
                LimitData.peakHold = val;
                return;
            }
            if (cmd == Limiter_CMD.Release)
            {
                LimitData.peakDecay = val;
                return;
            }
        }
    }
}
