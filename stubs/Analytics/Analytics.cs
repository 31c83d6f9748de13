// Stand-in for the Unity Analytics service: RecordEvent writes the event name and its
// parameters to the log instead of sending them. Unity.Services.Core and its Environments
// namespace get one empty type each, so the app's using directives resolve.
using System.Collections.Generic;
using System.Linq;

namespace Unity.Services.Analytics
{
    public class Event
    {
        internal readonly string m_Name;
        internal readonly List<KeyValuePair<string, object>> m_Parameters = new();

        public Event(string name)
        {
            m_Name = name;
        }

        protected void SetParameter(string name, object value)
        {
            m_Parameters.RemoveAll(p => p.Key == name);
            m_Parameters.Add(new(name, value));
        }
    }

    public class AnalyticsService
    {
        public static AnalyticsService Instance { get; } = new();

        public void RecordEvent(Event e)
        {
            UnityEngine.Debug.Log("Analytics event " + e.m_Name + ": "
                + string.Join(", ", e.m_Parameters.Select(p => p.Key + "=" + p.Value)));
        }
    }
}

namespace Unity.Services.Core
{
    public static class UnityServices {}
}

namespace Unity.Services.Core.Environments
{
    public static class EnvironmentsApi {}
}
