// Stands in for QuanoTix's MAUI platform head: starts MauiProgram.CreateMauiApp(), opens the App's window and runs its UI loop,
// posting each command read from standard input (one a line) to it; see Driver for the commands. Ends on 'quit' or end of input.
using Microsoft.Maui.StandIn;

Dialogs.Opened += d => Console.WriteLine(d);
Head.Open(QuanoTix.MauiProgram.CreateMauiApp);
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    try { Console.Write(Driver.Execute(line)); }
    catch (Exception e) { Console.WriteLine($"error: {(e is System.Reflection.TargetInvocationException { InnerException: { } inner } ? inner : e).Message}"); }
}
Head.Close();
