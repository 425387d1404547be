using System;
using System.Linq;
using System.Reflection;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var game = Assembly.Load("BriroVia");
            var launcher = game.GetTypes().FirstOrDefault(t => t.GetCustomAttributesData().Any(a => a.AttributeType.Name == "ActivityAttribute"));
            Console.WriteLine(launcher == null ? "The game assembly has no launcher activity yet." : "launcher: " + launcher.FullName);
            return 0;
        }
    }
}
