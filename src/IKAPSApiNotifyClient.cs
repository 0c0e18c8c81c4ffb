namespace KAPSApi
{
    /// <summary>
    /// Handed in by the app through MAIN.m_NotificationClient; PIPE_HELPER calls Notify for each
    /// line the service sends on the notification pipe.
    /// </summary>
    interface IKAPSApiNotifyClient
    {
        void Notify(string notification);
    }
}
