/*
 * Code-behind for a limiter panel that passes input from sliders, step taps, pickers and radio
 * buttons to a LIMITview, which is also the panel's binding context. The header-taking constructor
 * or CreateLimit stores a module header, builds or reconfigures the LIMITview, binds it and calls
 * UpdateData to push its values into the controls. Each handler picks the peak or rms channel from
 * the sender's ClassId and passes a Limiter_CMD and LimiterType to LMview. The RESupdate flag is
 * shared by all handlers, and while it is set, value-change events are ignored.
 */
using QuanoTix.ViewModel;
using DSPcore.lib;

namespace QuanoTix.Modules;

public partial class Limiter : ContentView
{
    /// <summary>
    /// Holds the header last given to a constructor or CreateLimit, and is passed to LIMITview when
    /// the view model is built or reconfigured.
    /// </summary>
    kStruct.tag_module_header moddata = new kStruct.tag_module_header(0); // モジュールデータの初期化
    /// <summary>
    /// Starts as a parameterless LIMITview so that the parameterless constructor has a binding
    /// context, and is replaced whenever a header is loaded without isCreate set.
    /// </summary>
    LIMITview LMview = new LIMITview();
    /// <summary>
    /// Only the header-taking constructor sets this, and it decides whether CreateLimit
    /// reconfigures the existing LMview or builds a new one.
    /// </summary>
    bool isCreate;                       // 初期化フラグ

    /// <summary>
    /// While true, the slider, picker and radio handlers return at once, so that values this class
    /// writes into controls are not sent back to LMview as user edits.
    /// </summary>
    bool RESupdate; // リソース更新フラグ


    //-- Public メソッド

    /// <summary>
    /// 再設定
    /// </summary>
    /// <param name="hdr">設定データへのポインタ</param>
    /// <param name="SameModule">モジュール更新フラグ。モジュールの変更があったかどうか</param>
    public void CreateLimit(kStruct.tag_module_header hdr, bool SameModule)
    {
        // The flag stays raised through the whole reload so that events fired by the rebind and
        // UpdateData are ignored. If isCreate was never set, as after the parameterless
        // constructor, a new LIMITview replaces LMview instead of ChangeLimiter being called.
        RESupdate = true;

        // モジュールヘッダ情報を保存
        moddata = hdr;

        // 生成済みなら設定を反映し、未生成ならクラスを初期化
        if (isCreate) LMview.ChangeLimiter(moddata);
        else LMview = new LIMITview(moddata);

        // バインディングの再設定
        BindingContext = LMview;

        // スライダと制限スイッチを更新
        LMview.UpdateData();

        // The flag is cleared only after UpdateData has returned, so later control changes are
        // treated as user input.
        RESupdate = false;
    }


    /// <summary>
    /// コンストラクタ
    /// </summary>
    public Limiter()
    {
        // The flag is raised before InitializeComponent, so any handler the XAML triggers while it
        // builds the controls returns early.
        RESupdate = true;

        InitializeComponent();

		// Binds the default LIMITview, and isCreate stays false here.
		BindingContext = LMview;

        RESupdate = false;
    }

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="hdr">設定データへのポインタ</param>
    /// <param name="SameModule">モジュール更新フラグ。モジュールの変更があったかどうか</param>
    public Limiter(kStruct.tag_module_header hdr, bool SameModule)
    {
        // The same guard as in CreateLimit covers the build, bind and UpdateData sequence below.
        RESupdate = true;

        // モジュールヘッダ情報を保存
        moddata = hdr;

        // Limiter_viewの設定
        LMview = new LIMITview(moddata);

        //--- 各リソース初期値設定
        isCreate = true;                  // モジュールの生成済みフラグ

        // LMview already exists at this point, so the BindingContext set just after can read a
        // view model built from hdr.
        InitializeComponent();            // コンポーネントの初期化

        // バインディングの再設定
        BindingContext = LMview;

        // スライダと制限スイッチを更新
        LMview.UpdateData();

        // From here on, control events reach LMview as user edits.
        RESupdate = false;
    }


    // 閾値用スライダ変更
    private void sldRMSThresh_ValueChanged(object sender, ValueChangedEventArgs e)
    {
        // Ignores the events caused by this class writing values, and any other events that fire
        // while the flag is set.
        if (RESupdate) return;

        Slider s = (Slider)sender;
        // Math.Round with no mode rounds halves to even, so 2.5 sends 2 and 3.5 sends 4, and the
        // slider's double is reduced to the int that ValueChange takes.
        int val = (int)Math.Round(s.Value, 0);

        // A ClassId other than "peak" or "rms" sends nothing. The other five slider handlers below
        // use the same dispatch and differ only in the Limiter_CMD.
        if (s.ClassId == "peak")                        // peak用
            LMview.ValueChange(Limiter_CMD.Thresh, LimiterType.PEAK, val);
        else if (s.ClassId == "rms")                   // rms用
            LMview.ValueChange(Limiter_CMD.Thresh, LimiterType.RMS, val);
    }

    // レシオ用スライダ変更
    private void sldRatio_ValueChanged(object sender, ValueChangedEventArgs e)
    {
        if (RESupdate) return;

        Slider s = (Slider)sender;
        int val = (int)Math.Round(s.Value, 0);

        if (s.ClassId == "peak")                        // peak用
            LMview.ValueChange(Limiter_CMD.Ratio, LimiterType.PEAK, val);
        else if (s.ClassId == "rms")                   // rms用
            LMview.ValueChange(Limiter_CMD.Ratio, LimiterType.RMS, val);
    }
    // アタック用スライダ変更
    private void sldRMSattack_ValueChanged(object sender, ValueChangedEventArgs e)
    {
        if (RESupdate) return;

        Slider s = (Slider)sender;
        int val = (int)Math.Round(s.Value, 0);

        if (s.ClassId == "peak")                        // peak用
            LMview.ValueChange(Limiter_CMD.Attack, LimiterType.PEAK, val);
        else if (s.ClassId == "rms")                   // rms用
            LMview.ValueChange(Limiter_CMD.Attack, LimiterType.RMS, val);
    }
    // ホールド用スライダ変更
    private void sldRMShold_ValueChanged(object sender, ValueChangedEventArgs e)
    {
        if (RESupdate) return;

        Slider s = (Slider)sender;
        int val = (int)Math.Round(s.Value, 0);

        if (s.ClassId == "peak")                        // peak用
            LMview.ValueChange(Limiter_CMD.Hold, LimiterType.PEAK, val);
        else if (s.ClassId == "rms")                   // rms用
            LMview.ValueChange(Limiter_CMD.Hold, LimiterType.RMS, val);
    }
    // リリース用スライダ変更
    private void sldRMSrel_ValueChanged(object sender, ValueChangedEventArgs e)
    {
        if (RESupdate) return;

        Slider s = (Slider)sender;
        int val = (int)Math.Round(s.Value, 0);

        if (s.ClassId == "peak")                        // peak用
            LMview.ValueChange(Limiter_CMD.Release, LimiterType.PEAK, val);
        else if (s.ClassId == "rms")                   // rms用
            LMview.ValueChange(Limiter_CMD.Release, LimiterType.RMS, val);
    }
    // ニー用スライダ変更
    private void sldRMSknee_ValueChanged(object sender, ValueChangedEventArgs e)
    {
        if (RESupdate) return;

        Slider s = (Slider)sender;
        int val = (int)Math.Round(s.Value, 0);

        if (s.ClassId == "peak")                        // peak用
            LMview.ValueChange(Limiter_CMD.Knee, LimiterType.PEAK, val);
        else if (s.ClassId == "rms")                   // rms用
            LMview.ValueChange(Limiter_CMD.Knee, LimiterType.RMS, val);
    }

    // さらに右に値を増やす
    private void tapThreshINC_Tapped(object sender, TappedEventArgs e)
    {
        // The flag is raised around ValueINC, so a slider ValueChanged raised synchronously while
        // the value is stepped is ignored by the slider handlers.
        RESupdate = true;
        // The tap recognizer is attached to a Border, and its ClassId carries the channel in the
        // same way as for the sliders.
        Border b = (Border)sender;

        if (b.ClassId == "peak")                         // peak用
            LMview.ValueINC(Limiter_CMD.Thresh, LimiterType.PEAK);
        else if (b.ClassId == "rms")                     // rms用
            LMview.ValueINC(Limiter_CMD.Thresh, LimiterType.RMS);

        // The flag is cleared again after the step, so later slider drags are handled.
        RESupdate = false;
    }
    // さらに左に値を減らす
    private void tapThreshDEC_Tapped(object sender, TappedEventArgs e)
    {
        // Steps the threshold down through ValueDEC, with no RESupdate change around the call. The
        // remaining INC and DEC tap handlers follow this pattern, one pair for each Limiter_CMD.
        Border b = (Border)sender;

        if (b.ClassId == "peak")                         // peak用
            LMview.ValueDEC(Limiter_CMD.Thresh, LimiterType.PEAK);
        else if (b.ClassId == "rms")                     // rms用
            LMview.ValueDEC(Limiter_CMD.Thresh, LimiterType.RMS);
    }

    // さらに右に値を増やす
    private void tapRatioINC_Tapped(object sender, TappedEventArgs e)
    {
        Border b = (Border)sender;

        if (b.ClassId == "peak")                         // peak用
            LMview.ValueINC(Limiter_CMD.Ratio, LimiterType.PEAK);
        else if (b.ClassId == "rms")                     // rms用
            LMview.ValueINC(Limiter_CMD.Ratio, LimiterType.RMS);
    }
    // さらに左に値を減らす
    private void tapRatiokDEC_Tapped(object sender, TappedEventArgs e)
    {
        Border b = (Border)sender;

        if (b.ClassId == "peak")                         // peak用
            LMview.ValueDEC(Limiter_CMD.Ratio, LimiterType.PEAK);
        else if (b.ClassId == "rms")                     // rms用
            LMview.ValueDEC(Limiter_CMD.Ratio, LimiterType.RMS);
    }

    // さらに右に値を増やす
    private void tapAttackINC_Tapped(object sender, TappedEventArgs e)
    {
        Border b = (Border)sender;

        if (b.ClassId == "peak")                         // peak用
            LMview.ValueINC(Limiter_CMD.Attack, LimiterType.PEAK);
        else if (b.ClassId == "rms")                     // rms用
            LMview.ValueINC(Limiter_CMD.Attack, LimiterType.RMS);
    }
    // さらに左に値を減らす
    private void tapAttackDEC_Tapped(object sender, TappedEventArgs e)
    {
        Border b = (Border)sender;

        if (b.ClassId == "peak")                         // peak用
            LMview.ValueDEC(Limiter_CMD.Attack, LimiterType.PEAK);
        else if (b.ClassId == "rms")                     // rms用
            LMview.ValueDEC(Limiter_CMD.Attack, LimiterType.RMS);
    }

    // さらに右に値を増やす
    private void tapHoldINC_Tapped(object sender, TappedEventArgs e)
    {
        Border b = (Border)sender;

        if (b.ClassId == "peak")                         // peak用
            LMview.ValueINC(Limiter_CMD.Hold, LimiterType.PEAK);
        else if (b.ClassId == "rms")                     // rms用
            LMview.ValueINC(Limiter_CMD.Hold, LimiterType.RMS);
    }
    // さらに左に値を減らす
    private void tapHoldDEC_Tapped(object sender, TappedEventArgs e)
    {
        Border b = (Border)sender;

        if (b.ClassId == "peak")                         // peak用
            LMview.ValueDEC(Limiter_CMD.Hold, LimiterType.PEAK);
        else if (b.ClassId == "rms")                     // rms用
            LMview.ValueDEC(Limiter_CMD.Hold, LimiterType.RMS);
    }

    // さらに右に値を増やす
    private void tapReleaseINC_Tapped(object sender, TappedEventArgs e)
    {
        Border b = (Border)sender;

        if (b.ClassId == "peak")                         // peak用
            LMview.ValueINC(Limiter_CMD.Release, LimiterType.PEAK);
        else if (b.ClassId == "rms")                     // rms用
            LMview.ValueINC(Limiter_CMD.Release, LimiterType.RMS);
    }
    // さらに左に値を減らす
    private void tapReleaseDEC_Tapped(object sender, TappedEventArgs e)
    {
        Border b = (Border)sender;

        if (b.ClassId == "peak")                         // peak用
            LMview.ValueDEC(Limiter_CMD.Release, LimiterType.PEAK);
        else if (b.ClassId == "rms")                     // rms用
            LMview.ValueDEC(Limiter_CMD.Release, LimiterType.RMS);
    }

    // さらに右に値を増やす
    private void tapKneeINC_Tapped(object sender, TappedEventArgs e)
    {
        Border b = (Border)sender;

        if (b.ClassId == "peak")                         // peak用
            LMview.ValueINC(Limiter_CMD.Knee, LimiterType.PEAK);
        else if (b.ClassId == "rms")                     // rms用
            LMview.ValueINC(Limiter_CMD.Knee, LimiterType.RMS);
    }
    // さらに左に値を減らす
    private void tapKneeDEC_Tapped(object sender, TappedEventArgs e)
    {
        Border b = (Border)sender;

        if (b.ClassId == "peak")                         // peak用
            LMview.ValueDEC(Limiter_CMD.Knee, LimiterType.PEAK);
        else if (b.ClassId == "rms")                     // rms用
            LMview.ValueDEC(Limiter_CMD.Knee, LimiterType.RMS);
    }

    // 制限種別変更
    private void pckType_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Ignores index changes caused while this class loads values.
        if (RESupdate) return;

        Picker pick = (Picker)sender;

        // SelectedIndex is passed as it stands, including -1 if the picker has no selection.
        if (pick.ClassId == "peak")                      // peak用
            LMview.LimitTypeChange(pick.SelectedIndex, LimiterType.PEAK);
        else if (pick.ClassId == "rms")                  // rms用
            LMview.LimitTypeChange(pick.SelectedIndex, LimiterType.RMS);
    }

    // 制限のON/OFF切り替え
    private void tapLimitBypass_Tapped(object sender, TappedEventArgs e)
    {
        // Calls LimitBypass on every tap, whatever the sender and whatever the state of RESupdate.
        LMview.LimitBypass();
    }

    // ホールド時間のRadioButtonが変更されたとき
    private void rdoHold_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        // CheckedChanged fires both for the button being cleared and for the one being checked, so
        // only the newly checked button (e.Value true) goes on.
        if (RESupdate || !e.Value) return;

        RadioButton rdo = (RadioButton)sender;

        // The soft, normal and fast buttons map to 0, 1 and 2, always for the PEAK channel. Any
        // other ClassId is ignored.
        if (rdo.ClassId == "soft")                      // soft用
            LMview.AmpLimitChange(Limiter_CMD.Hold, LimiterType.PEAK, 0);
        else if (rdo.ClassId == "normal")                  // normal用
            LMview.AmpLimitChange(Limiter_CMD.Hold, LimiterType.PEAK, 1);
        else if (rdo.ClassId == "fast")                  // fast用
            LMview.AmpLimitChange(Limiter_CMD.Hold, LimiterType.PEAK, 2);
    }

    // リリース時間のRadioButtonが変更されたとき
    private void rdoRelease_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        // Uses the same guard as the hold buttons, so only the newly checked release button is
        // passed on.
        if (RESupdate || !e.Value) return;

        RadioButton rdo = (RadioButton)sender;

        // Uses the same soft, normal and fast mapping to 0, 1 and 2 as the hold buttons, but sends
        // Limiter_CMD.Release.
        if (rdo.ClassId == "soft")                      // soft用
            LMview.AmpLimitChange(Limiter_CMD.Release, LimiterType.PEAK, 0);
        else if (rdo.ClassId == "normal")                  // normal用
            LMview.AmpLimitChange(Limiter_CMD.Release, LimiterType.PEAK, 1);
        else if (rdo.ClassId == "fast")                  // fast用
            LMview.AmpLimitChange(Limiter_CMD.Release, LimiterType.PEAK, 2);
    }

}
