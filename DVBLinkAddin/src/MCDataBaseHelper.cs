/*
 * Static helpers that read and update the Media Center guide and device database through the
 * default object store held in one shared field. Device groups, devices, lineups and channels are
 * looked up by numeric object id through GetStoredObject, which returns the type's default instead
 * of throwing when an id is missing or refers to another type. The lookups therefore return an
 * empty list, 0, an empty string or false rather than failing. The UId helpers build keyed strings
 * and pass them to FindOrCreate. Methods return ids, not objects, so channel details are fetched
 * separately with GetChannelParams.
 */
using System;
using System.Collections.Generic;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Guide;
using Microsoft.MediaCenter.Store; //for ObjectStore
using Microsoft.MediaCenter.Pvr; //for Util

namespace DVBLinkAddin
{
    internal static class MCDataBaseHelper
    {
        private const string MCPROGRAM_ID_FORMAT = "!MCProgram!{0}!{1}!{2}";
        private const string DVBLINK_SERVICE_FORMAT = "!DVBLinkService!{0}";

        /// <summary>
        /// Initialized once when the class is first used; every method works on this same store.
        /// </summary>
        private static ObjectStore objectStore_ = Util.DefaultObjectStore;
        public static ObjectStore MCObjectStore { get { return MCDataBaseHelper.objectStore_; } }

        /// <summary>
        /// The using block disposes the helper as soon as the notification has been sent.
        /// </summary>
        public static void StartIndexer()
        {
            using (WDSHelper indexer = new WDSHelper())
            {
                indexer.NotifyIndexerItemsChanged();
            }
        }

        /// <summary>
        /// Example: service 12, epg id "e7" and time string "t1" give the key
        /// "!MCProgram!12!e7!t1". The same three inputs always produce the same key, so repeated
        /// calls resolve the same UId.
        /// </summary>
        public static UId GetProgramUId(long service_id, string epg_id, string data_time)
        {
            return MCDataBaseHelper.objectStore_.UIds.FindOrCreate(String.Format(MCPROGRAM_ID_FORMAT, service_id, epg_id, data_time));
        }

        /// <summary>
        /// Example: merged channel 40 gives the key "!DVBLinkService!40".
        /// </summary>
        public static UId GetDVBLinkServiceUId(long merged_channel_id)
        {
            return MCDataBaseHelper.objectStore_.UIds.FindOrCreate(String.Format(DVBLINK_SERVICE_FORMAT, merged_channel_id));
        }

        /// <summary>
        /// Only devices in enabled groups are checked. String.Contains is a case-sensitive ordinal
        /// match, so "DVBLink" matches a device named "DVBLink TV 1" but not one named "dvblink".
        /// </summary>
        public static List<long> FindDVBLinkDevices(string name)
        {
            List<long> result = new List<long>();

            DeviceGroups device_groups = new DeviceGroups(objectStore_);

            foreach (DeviceGroup group in device_groups)
            {
                if (group.IsEnabled)
                {
                    foreach (Device device in group.Devices)
                    {
                        if (device.Name.Contains(name))
                        {
                            result.Add(device.Id);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// An unknown id does nothing. The scan config is written back before the device itself.
        /// </summary>
        public static void DisableBackgroundScan(long device_id)
        {
            Device device = GetStoredObject<Device>(device_id);
            if (device != null)
            {
                device.ScanDeviceConfig.PeriodicScanOptions = InbandLoaderOptions.None;
                device.ScanDeviceConfig.Update();
                device.Update();
            }
        }

        /// <summary>
        /// Any option other than None counts as enabled; a missing device reports false.
        /// </summary>
        public static bool IsBackgroundScanEnabled(long deviceId)
        {
            bool result = false;

            Device device = GetStoredObject<Device>(deviceId);
            if (device != null)
            {
                if (device.ScanDeviceConfig.PeriodicScanOptions != InbandLoaderOptions.None)
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Union of the devices' channel ids in first-seen order, without duplicates: devices with
        /// channels [1,2] and [2,3] give [1,2,3]. List.Contains rescans the result for each
        /// channel.
        /// </summary>
        public static List<long> GetDVBLinkChannels(List<long> dvblink_devices)
        {
            List<long> merged_channels = new List<long>();

            foreach (long device in dvblink_devices)
            {
                List<long> device_channels = GetDeviceChannels(device);
                foreach (long channel in device_channels)
                {
                    if (merged_channels.Contains(channel) == false)
                    {
                        merged_channels.Add(channel);
                    }
                }
            }
            return merged_channels;
        }

        /// <summary>
        /// Keeps only the six listed channel types and drops any other; an id that is not a
        /// MergedLineup yields an empty list.
        /// </summary>
        public static List<long> GetMergedChannels(long lineup_id)
        {
            List<long> result = new List<long>();

            MergedLineup merged_lineup = MCDataBaseHelper.GetStoredObject<MergedLineup>(lineup_id);
            if (merged_lineup != null)
            {
                List<Channel> lineup_channels = merged_lineup.GetGridChannels();
                foreach (Channel channel in lineup_channels)
                {
                    if ((channel.ChannelType == ChannelType.TV) ||
                        (channel.ChannelType == ChannelType.Radio) ||
                        (channel.ChannelType == ChannelType.TVRadio) ||
                        (channel.ChannelType == ChannelType.BroadcastData) ||
                        (channel.ChannelType == ChannelType.Other) ||
                        (channel.ChannelType == ChannelType.Undefined))
                    {
                        result.Add(channel.Id);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// A channel of the device's scanned lineup counts only if one of its tuning infos names
        /// this device; the break adds it once even when several of them match.
        /// </summary>
        public static List<long> GetDeviceChannels(long device_id)
        {
            List<long> device_channels = new List<long>();

            Device device = MCDataBaseHelper.GetStoredObject<Device>(device_id);
            if (device != null)
            {
                Lineup scanned_lineup = device.ScannedLineup;
                if (scanned_lineup != null)
                {
                    Channel[] channels = scanned_lineup.GetChannels();
                    foreach (Channel channel in channels)
                    {
                        if (channel.TuningInfos != null)
                        {
                            foreach (TuningInfo tuning_info in channel.TuningInfos)
                            {
                                if (tuning_info.Device.Id == device_id)
                                {
                                    device_channels.Add(channel.Id);
                                    break; // stop foreach
                                }
                            }
                        }
                    }
                }
            }
            return device_channels;
        }

        /// <summary>
        /// Takes the first enabled group in enumeration order; 0 means there is no enabled group or
        /// the group has no lineup.
        /// </summary>
        public static long GetMainLineup()
        {
            long object_id = 0;

            DeviceGroups device_groups = new DeviceGroups(objectStore_);
            DeviceGroup active_device_group = null;

            foreach (DeviceGroup device_group in device_groups)
            {
                if (device_group.IsEnabled)
                {
                    active_device_group = device_group;
                    break;
                }
            }
            if (active_device_group != null)
            {
                if (active_device_group.Lineup != null)
                {
                    object_id = active_device_group.Lineup.Id;
                }
            }
            return object_id;
        }

        /// <summary>
        /// Collects every lineup of every region; regions whose Lineups is null are skipped.
        /// </summary>
        public static List<long> GetWmisLineups()
        {
            List<long> lineups = new List<long>();
            Regions regions = new Regions(objectStore_);
            foreach (Region region in regions)
            {
                if (region.Lineups != null)
                {
                    foreach (Lineup lineup in region.Lineups)
                    {
                        lineups.Add(lineup.Id);
                    }
                }
            }
            return lineups;
        }

        public static string GetLineupName(long lineup_id)
        {
            string result = String.Empty;

            Lineup lineup = MCDataBaseHelper.GetStoredObject<Lineup>(lineup_id);

            if (lineup != null)
            {
                result = lineup.Name;
            }
            return result;
        }

        public static List<long> GetLineupChannels(long lineup_id)
        {
            List<long> result = new List<long>();

            Lineup lineup = MCDataBaseHelper.GetStoredObject<Lineup>(lineup_id);
            if (lineup != null)
            {
                Channel[] lineup_channels = lineup.GetChannels();
                foreach (Channel channel in lineup_channels)
                {
                    result.Add(channel.Id);
                }
            }
            return result;
        }

        /// <summary>
        /// Never returns null: for an unknown id the result is a new MCChannel with its fields left
        /// at their defaults, so a miss shows only as unset fields.
        /// </summary>
        public static MCChannel GetChannelParams(long channel_id)
        {
            MCChannel result = new MCChannel();

            Channel channel = MCDataBaseHelper.GetStoredObject<Channel>(channel_id);
            if (channel != null)
            {
                result.ID = channel_id;
                result.Name = channel.CallSign;
                result.Number = channel.Number;
                result.Subnumber = channel.SubNumber;
            }
            return result;
        }

        /// <summary>
        /// Exceptions from the store indexer, such as for an unknown id, are caught, and an object
        /// of another type also gives default(T), which is null for reference types. The cast goes
        /// through object because an unconstrained T cannot be cast directly from StoredObject.
        /// </summary>
        public static T GetStoredObject<T>(long object_id)
        {
            T result = default(T);

            try
            {
                Microsoft.MediaCenter.Store.StoredObject msc_object =
                    objectStore_[object_id];
                if (msc_object is T)
                {
                    result = (T)(object)msc_object;
                }
            }
            catch
            {
                result = default(T);
            }
            return result;
        }
    }

}
