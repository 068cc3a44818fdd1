namespace QuanoTix.Pages;

public partial class DeviceSetting : ContentPage
{
}
