// Marks an advertising handler whose videos HeyZap's mediation may set up (see AdvertisingHandlerHeyZap).
public interface IHeyZapMediatableAdvertisingHandler
{
}
