// Stand-in for the Unity player executable: loads the game scripts assembly and runs the stand-in player loop
// until Application.Quit, then ends the process with the code given to it.
using System;
using System.Reflection;

static class Program
{
    static int Main()
    {
        int code = UnityEngine.PlayerLoop.Run(Assembly.Load("Assembly-CSharp"));
        Environment.Exit(code);
        return code;
    }
}
