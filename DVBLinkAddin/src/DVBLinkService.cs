using Microsoft.MediaCenter.Store;

namespace DVBLinkAddin
{
    /// <summary>
    /// The add-in's own object in the host's store: it keeps the provider's EPG channel id of one
    /// merged channel, found through MCDataBaseHelper.GetDVBLinkServiceUId.
    /// </summary>
    public class DVBLinkService : StoredObject
    {
        public DVBLinkService(string epg_id)
        {
            EpgId = epg_id;
        }

        public string EpgId { get; set; }
    }

    public class DVBLinkServices : StoredObjects<DVBLinkService>
    {
        public DVBLinkServices(ObjectStore store)
            : base(store)
        {
        }
    }
}
