/*
 * Plain field holders that Newtonsoft.Json fills from the server's version reply.
 */
namespace UpdateLib.Updater
{
    public class AppVersion
    {
        public string error;
        public string version;
        public UpdateSettings settings;
    }

    public class UpdateSettings
    {
        public string type;
    }
}
