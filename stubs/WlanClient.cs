// Stand-in for the Native Wifi client (wlanapi), which these machines lack. MAIN.Initialize only
// creates it, so it holds nothing.
namespace KAPSApi
{
    class WlanClient
    {
    }
}
