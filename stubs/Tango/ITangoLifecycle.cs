// Stand-in for ITangoLifecycle (Google Tango Unity SDK, a phone AR service not available here): the service lifecycle
// callbacks that TangoApplication sends to the objects registered with it. Global namespace, as src/UIManager.cs names it
// without `using Tango;`.
public interface ITangoLifecycle
{
    void OnTangoPermissions(bool permissionsGranted);

    void OnTangoServiceConnected();

    void OnTangoServiceDisconnected();
}
