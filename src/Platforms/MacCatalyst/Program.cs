using ObjCRuntime;
using UIKit;
using DSPcore.lib;
using DSPcore.lib.ViewModels;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace QuanoTix;

public class Program
{
    static void Main(string[] args)
    {
        // Hands control to the UIKit run loop with AppDelegate as delegate; this call does not
        // return while the app runs.
        UIApplication.Main(args, null, typeof(AppDelegate));
    }

    public async Task<PermissionStatus> CheckAndRequestLocationPermission()
    {
        var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

        // If already granted, no need to request again
        if (status == PermissionStatus.Granted)
            return status;

        // On iOS, once a permission has been denied it may not be requested again from the application
        if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
            return status;

        Permissions.ShouldShowRationale<Permissions.LocationWhenInUse>();

        // Prompts the user, and the answer replaces the status checked earlier.
        status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
        return status;
    }
}
