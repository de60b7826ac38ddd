/*
 * Start and stop only, the view that TimerFactory.CreateOnUi hands out.
 */
namespace NorveVia.UI.Framework.Threading.Timers;

public interface ITimer
{
    void Start();

    void Stop();
}
