using UnityEngine;
using Xunit;
public class ZzIntegDebug : GameTest
{
    [Fact]
    public void Dbg()
    {
        OnMain(() =>
        {
            Program.Start();
            Engine.RunSeconds(15);
            var toast = GameObject.Find("UI/Camera").transform.Find("Notification").GetComponent<MenuPageNotificationWindow>();
            toast._notificationDisplayDuration = 0.5f;
            MenuPageNotificationWindow.ShowNotificationMessage("Done", "A task");
            for (int i = 0; i < 10; i++) { System.Threading.Thread.Sleep(200); Engine.RunSeconds(0.2f); System.Console.WriteLine("DBG " + i + " " + (GameObject.Find("UI/Camera/Notification") != null) + " rt=" + Time.realtimeSinceStartup); }
            foreach (var e in Engine.Exceptions) System.Console.WriteLine("DBG EX " + e);
        });
    }
}
