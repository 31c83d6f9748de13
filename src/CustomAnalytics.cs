/// <summary>
/// Defines typed custom events for Unity Analytics: each passes its event name to the base Event,
/// and its write-only properties store values as named event parameters.
/// </summary>
public class CustomAnalytics
{
    public class ErrorEvent : Unity.Services.Analytics.Event
    {
        public ErrorEvent() : base("error") {}
        /// <summary>
        /// The parameter key is "codeInt", so it differs from the property name.
        /// </summary>
        public int Code { set { SetParameter("codeInt", value); } }
    }

    public class AppStartedEvent : Unity.Services.Analytics.Event
    {
        public AppStartedEvent() : base("appStarted") {}
        /// <summary>
        /// The value is sent as a string, so its format is whatever the caller supplies.
        /// </summary>
        public string StartTime { set { SetParameter("startTime", value); } }
        public int RunCount { set { SetParameter("runCount", value); } }
    }

    public class RevealSuccessEvent : Unity.Services.Analytics.Event
    {
        public RevealSuccessEvent() : base("revealSuccess") {}
        /// <summary>
        /// These properties have setters only, so values can be assigned, for example in an object
        /// initializer, but never read back.
        /// </summary>
        public string ImageSize { set { SetParameter("imageSize", value); } }
        public int RevealCount { set { SetParameter("revealCount", value); } }
    }

    public class CreateSuccessEvent : Unity.Services.Analytics.Event
    {
        public CreateSuccessEvent() : base("createSuccess") {}
        public string ImageSize { set { SetParameter("imageSize", value); } }
        public int CreateCount { set { SetParameter("createCount", value); } }
    }
}
