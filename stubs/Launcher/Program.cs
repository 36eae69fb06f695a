// Does the Android system's part: creates MainActivity, runs its OnCreate, and prints the Shell
// and the page shown.
using System;
using Xamarin.Forms;

var activity = new iPress.Droid.MainActivity();
activity.Create();
var shell = Shell.Current;
Console.WriteLine(shell.Title);
foreach (var item in shell.Items)
    Console.WriteLine("  " + item.Title);
Console.WriteLine("Page: " + activity.CurrentPage?.Title);
return 0;
