/*
 * Fixed fallback values: placeholder client id, persistent session cache on.
 */
namespace Lornetec.Dms.Imanage.Config;

public class DefaultImanageConfig : IImanageConfig
{
    public string ClientId => "YOUR_IMANAGE_CLIENT_ID";
    public bool UsePersistentSessionCache => true;
}
