/*
 * Exposes the panel's announcement, newest version and download link, fetching each anew on every
 * property read.
 */
using System;

namespace syrotor.Cs
{
    public class ServerPanelMeg
    {
        static string AnnouncementUrl = "https://updates.example/Messages/Announcement.txt";//公告栏
        static string PanelVersionUrl = "https://updates.example/Messages/PanelVersion.txt";//网盘版本号



        /// <summary>
        /// Throws if the version key is missing or its value is not a version string.
        /// </summary>
        public static Version GetPanelNewestVersion =>
            new Version(NyanCloud.TryToFindKey(PanelVersionUrl, "version"));

        public static string GetPanelNewestDownloadUrl =>
            NyanCloud.TryToFindKey(PanelVersionUrl, "url");
        public static string GetAnnouncement =>
            NyanCloud.GetUrlAllText(AnnouncementUrl);

    }
}
