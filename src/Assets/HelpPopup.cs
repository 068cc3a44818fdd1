namespace QuanoTix.Assets;

// Help for one control: InfoPopup showing the control's id (its close tap is InfoPopup.OnClose)
public class HelpPopup : InfoPopup
{
    public HelpPopup(string id)
    {
        BindingContext = id;
    }
}
