/*
 * Displays an FIR module's settings and phase plot. The header-taking constructor or CreateFIR
 * wraps the header in a FIR_DATA that becomes the binding context. DrawEQ then passes that
 * object's firData to a new EQfftGenerator aimed at the shared EQdrawer and redraws the line
 * views, which sit above the background in grdGraph.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using QuanoTix.Modules.EQfft;
using DSPcore.lib;
using DSPcore.lib.ViewModels;
using DSPcore.lib.Calculate;
namespace QuanoTix.Modules;
public partial class FIR : ContentView
{
    kStruct.tag_module_header moddata = new kStruct.tag_module_header(0);
    public FIR_DATA firData = new FIR_DATA();

    private EQfftGenerator EQfftGen;
    private EQdrawer? EQdraw;

    private GraphicsView grvBackground = new GraphicsView();
    private GraphicsView grvPhaseLine = new GraphicsView();
    private GraphicsView grvGlobalLine = new GraphicsView();

    private int sampleRate = EQfftCalculate.SampleRate;
    
    public FIR()
	{
		InitializeComponent();
	}
    /// <summary>
    /// Only this constructor creates EQdraw, so after the parameterless one DrawEQ always returns
    /// early.
    /// </summary>
    public FIR(kStruct.tag_module_header hdr)
    {
        InitializeComponent();

        this.moddata = hdr;
        
        firData = new FIR_DATA(moddata);
        BindingContext = firData;

        //EQ Draw
        EQdraw = new EQfft.EQdrawer();
        EQdraw.isPhase = true;
        EQdraw.InitialDrawData();

        

        //그래프 그리기
        grvBackground.Drawable = EQdraw.DBackGround;
        grdGraph.Children.Add(grvBackground);

        grvPhaseLine.Drawable = EQdraw.DphaseLine;
        grdGraph.Children.Add(grvPhaseLine);

        grvGlobalLine.Drawable = EQdraw.DglobalLine;
        grdGraph.Children.Add(grvGlobalLine);
         

        DrawEQ(); 
    }

    public void CreateFIR(kStruct.tag_module_header hdr)
    {
        this.moddata = hdr;
        
        firData = new FIR_DATA(moddata);
        BindingContext = firData;
        DrawEQ();
    }

    private void DrawEQ()
    {

        //Tap이 0이면 PASS
        if (firData.FirDataTap == 0)
        {
            return;
        }

        if (EQdraw == null)
        {
            return;
        }
            
        
        EQfftGen = new EQfftGenerator(0);
        EQfftGen.setFFTAdapter(EQdraw, firData.firData, 0, sampleRate);

        // Only the line views are redrawn; the background is left as is.
        grvPhaseLine.Invalidate();
        grvGlobalLine.Invalidate();
    }
    private void tapEnable_Tapped(object sender, TappedEventArgs e)
    {
        // Tapping only turns bypass off; nothing here turns it back on.
        firData.FIR_Bypass = kBYPASS.bypassOFF;
    }
}
