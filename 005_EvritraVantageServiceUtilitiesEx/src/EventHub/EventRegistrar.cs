/*
 * Registers and unregisters event-hub subscriptions over RPC and returns the error code from the
 * reply. Every typed overload serializes its args to JSON and wraps them in an EventSubscription
 * whose Name fixes the event kind. Each one ends in RegisterCustomEvent or UnRegisterCustomEvent,
 * which build a Request for the Evritra.Vantage.EventHub contract and send it to Endpoint.
 * Single-subscription overloads put the one item into a one-element args array, and the by-name
 * unregister helpers build entries holding only a friendly name or task name. Nothing is cached
 * between calls, and the static Endpoint is the only shared state.
 */
using Evritra.Vantage;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub.Subscription;
using Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs;
using System.Collections.Generic;

namespace Evritra.VantageService.UtilitiesExtensions.EventHub
{
    public class EventRegistrar
    {
        /// <summary>
        /// Target passed to every RpcClient this class creates. It is internal and not readonly, so
        /// code in the same assembly can reassign it, and later calls use the new value.
        /// </summary>
        internal static string Endpoint = "8EEFA2E8-D033-4A08-A484-139C0B09371D";

        /// <summary>
        /// Sets AdoptedNotifyPolicy on the caller's own object before serializing it, so the
        /// instance passed in stays modified after the call. The subscription's JSON becomes the
        /// request payload under the RegisterEvent command.
        /// </summary>
        public static int RegisterCustomEvent(EventSubscription ev)
        {
            ev.AdoptedNotifyPolicy = true;
            var request = new Request()
            {
                Contract = "Evritra.Vantage.EventHub",
                Command = "RegisterEvent",
                Payload = ev.ToJson(),
            };
            // Each call makes one round trip: a fresh RpcClient sends the request JSON, and the
            // reply text goes straight into Response.FromJson. Only ErrorCode is returned, and any
            // other response content is dropped.
            return Response.FromJson(new RpcClient(Endpoint).MakeRequest(request.ToJson(), null, null)).ErrorCode;
        }

        /// <summary>
        /// Same steps as RegisterCustomEvent, including setting AdoptedNotifyPolicy on the passed
        /// object. Only the command string differs, so a register payload and its matching
        /// unregister payload have the same shape.
        /// </summary>
        public static int UnRegisterCustomEvent(EventSubscription ev)
        {
            ev.AdoptedNotifyPolicy = true;
            var request = new Request()
            {
                Contract = "Evritra.Vantage.EventHub",
                Command = "UnRegisterEvent",
                Payload = ev.ToJson(),
            };
            return Response.FromJson(new RpcClient(Endpoint).MakeRequest(request.ToJson(), null, null)).ErrorCode;
        }

        /// <summary>
        /// Each typed overload fixes the subscription Name, which together with the serialized args
        /// marks the event kind in the payload. Each Register and UnRegister pair in this class
        /// uses the same literal, here SessionChangeEvent.
        /// </summary>
        public static int RegisterEvent(SessionChangeSubArgs eventSubArgs, AgentNotifyPolicy notifyPolicy, bool noDelay = false)
        {
            return RegisterCustomEvent(new EventSubscription()
            {
                Name = "SessionChangeEvent",
                SubscriptionArgsJson = eventSubArgs.ToJson(),
                NotifyPolicy = notifyPolicy,
                NoDelay = noDelay
            });
        }
        public static int UnRegisterEvent(SessionChangeSubArgs eventSubArgs, AgentNotifyPolicy notifyPolicy, bool noDelay = false)
        {
            return UnRegisterCustomEvent(new EventSubscription()
            {
                Name = "SessionChangeEvent",
                SubscriptionArgsJson = eventSubArgs.ToJson(),
            });
        }
        /// <summary>
        /// Takes a prepared args object, which may list several apps, and sends them all in one
        /// request.
        /// </summary>
        public static int RegisterEvent(AppxDeploymentSubArgs eventSubArgs, AgentNotifyPolicy notifyPolicy, bool noDelay = false)
        {
            return RegisterCustomEvent(new EventSubscription()
            {
                Name = "AppxDeploymentEvent",
                SubscriptionArgsJson = eventSubArgs.ToJson(),
                NotifyPolicy = notifyPolicy,
                NoDelay = noDelay
            });
        }
        /// <summary>
        /// Convenience form for one app: it becomes the sole element of Apps, and the args overload
        /// does the rest. For example, one subscription yields a payload whose Apps array has
        /// length 1.
        /// </summary>
        public static int RegisterEvent(AppxDeploymentSubscription appxSubscription, AgentNotifyPolicy notifyPolicy, bool noDelay = false)
        {
            var eventSubArgs = new AppxDeploymentSubArgs();
            eventSubArgs.Apps = new AppxDeploymentSubscription[] { appxSubscription };
            return RegisterEvent(eventSubArgs, notifyPolicy, noDelay);
        }

        /// <summary>
        /// Unregisters the apps listed in the args, copying the notify policy and no-delay flag
        /// into the subscription as the register path does.
        /// </summary>
        public static int UnRegisterEvent(AppxDeploymentSubArgs eventSubArgs, AgentNotifyPolicy notifyPolicy, bool noDelay = false)
        {
            return UnRegisterCustomEvent(new EventSubscription()
            {
                Name = "AppxDeploymentEvent",
                SubscriptionArgsJson = eventSubArgs.ToJson(),
                NotifyPolicy = notifyPolicy,
                NoDelay = noDelay
            });
        }
        /// <summary>
        /// Builds an entry with only FriendlyName set, and every other field keeps its default when
        /// serialized. The name is therefore the only value this entry carries.
        /// </summary>
        public static int UnRegisterAppxDeploymentEvent(string friendlyName, AgentNotifyPolicy notifyPolicy, bool noDelay = false)
        {
 
           var appxSubs = new AppxDeploymentSubArgs();
           appxSubs.Apps = new AppxDeploymentSubscription[] { new AppxDeploymentSubscription() { FriendlyName = friendlyName } };

           return UnRegisterEvent(appxSubs, notifyPolicy, noDelay);
        }

        /// <summary>
        /// Collects one entry per name, in input order and keeping duplicates, and sends them all
        /// in one request, so three names cost one RPC rather than three. An empty array still
        /// sends a request with an empty Apps array. A null array throws NullReferenceException in
        /// the foreach before any request is made.
        /// </summary>
        public static int UnRegisterAppxDeploymentEvents(string[] friendlyNames, AgentNotifyPolicy notifyPolicy, bool noDelay = false)
        {
            var appxSubscriptions = new List<AppxDeploymentSubscription>();
            foreach (var friendlySubName in friendlyNames)
            {
                var subscription = new AppxDeploymentSubscription() { FriendlyName = friendlySubName };
                appxSubscriptions.Add(subscription);
            }

            var appxSubs = new AppxDeploymentSubArgs();
            appxSubs.Apps = appxSubscriptions.ToArray();

            return UnRegisterEvent(appxSubs, notifyPolicy, noDelay);
        }


        /// <summary>
        /// Process monitor subscriptions are sent under the ProcessMonitorEvent name, and the args
        /// type keeps its entries in Apps, as the appx path does.
        /// </summary>
        public static int RegisterEvent(ProcessMonitorSubArgs eventSubArgs, AgentNotifyPolicy notifyPolicy, bool noDelay = false)
        {
            return RegisterCustomEvent(new EventSubscription()
            {
                Name = "ProcessMonitorEvent",
                SubscriptionArgsJson = eventSubArgs.ToJson(),
                NotifyPolicy = notifyPolicy,
                NoDelay = noDelay
            });
        }
        /// <summary>
        /// A single process subscription becomes the only entry in Apps.
        /// </summary>
        public static int RegisterEvent(ProcessMonitorSubscription processMonitorSubscription, AgentNotifyPolicy notifyPolicy, bool noDelay = false)
        {
            var appSubs = new ProcessMonitorSubArgs();
            appSubs.Apps = new ProcessMonitorSubscription[] { processMonitorSubscription };

            return RegisterEvent(appSubs, notifyPolicy, noDelay);
        }

        /// <summary>
        /// Mirrors the process register overload with the same name and flags, but sends
        /// UnRegisterEvent instead.
        /// </summary>
        public static int UnRegisterEvent(ProcessMonitorSubArgs eventSubArgs, AgentNotifyPolicy notifyPolicy, bool noDelay = false)
        {
            return UnRegisterCustomEvent(new EventSubscription()
            {
                Name = "ProcessMonitorEvent",
                SubscriptionArgsJson = eventSubArgs.ToJson(),
                NotifyPolicy = notifyPolicy,
                NoDelay = noDelay
            });
        }

        /// <summary>
        /// Single-name removal: builds a one-element Apps array whose entry carries only
        /// FriendlyName.
        /// </summary>
        public static int UnRegisterProcessMonitorEvent(string friendlyName, AgentNotifyPolicy notifyPolicy, bool noDelay = false)
        {
            var appSubs = new ProcessMonitorSubArgs();
            appSubs.Apps = new ProcessMonitorSubscription[] { new ProcessMonitorSubscription() { FriendlyName = friendlyName } };

            return UnRegisterEvent(appSubs, notifyPolicy, noDelay);
        }

        /// <summary>
        /// Batch removal by name, following the appx batch pattern. Order and duplicates are
        /// preserved, all names go in one request, empty input still sends a request, and null
        /// input throws in the foreach.
        /// </summary>
        public static int UnRegisterProcessMonitorEvents(string[] friendlyNames, AgentNotifyPolicy notifyPolicy, bool noDelay = false)
        {
            var appSubscriptions = new List<ProcessMonitorSubscription>();
            foreach (var friendlySubName in friendlyNames)
            {
                var subscription = new ProcessMonitorSubscription() { FriendlyName = friendlySubName };
                appSubscriptions.Add(subscription);
            }

            var appSubs = new ProcessMonitorSubArgs();
            appSubs.Apps = appSubscriptions.ToArray();

            return UnRegisterEvent(appSubs, notifyPolicy, noDelay);
        }


        /// <summary>
        /// Device change args hold their entries in Devices rather than Apps.
        /// </summary>
        public static int RegisterEvent(DeviceChangeSubArgs eventSubArgs, AgentNotifyPolicy notifyPolicy, bool noDelay = false)
        {
            return RegisterCustomEvent(new EventSubscription()
            {
                Name = "DeviceChangeEvent",
                SubscriptionArgsJson = eventSubArgs.ToJson(),
                NotifyPolicy = notifyPolicy,
                NoDelay = noDelay
            });
        }

        /// <summary>
        /// Wraps one device subscription into a single-element Devices array before delegating.
        /// </summary>
        public static int RegisterEvent(DeviceChangeSubscription deviceChangeSubscription, AgentNotifyPolicy notifyPolicy, bool noDelay = false)
        {
            var deviceChangeSubscriptionArgs = new DeviceChangeSubArgs();
            deviceChangeSubscriptionArgs.Devices = new DeviceChangeSubscription[] { deviceChangeSubscription };
            return RegisterEvent(deviceChangeSubscriptionArgs, notifyPolicy, noDelay);
        }

        /// <summary>
        /// Unregister counterpart for device change, passing the notify policy and no-delay flag
        /// through.
        /// </summary>
        public static int UnRegisterEvent(DeviceChangeSubArgs eventSubArgs, AgentNotifyPolicy notifyPolicy, bool noDelay = false)
        {
            return UnRegisterCustomEvent(new EventSubscription()
            {
                Name = "DeviceChangeEvent",
                SubscriptionArgsJson = eventSubArgs.ToJson(),
                NotifyPolicy = notifyPolicy,
                NoDelay = noDelay
            });
        }

        /// <summary>
        /// Removes one device subscription that the payload identifies only by FriendlyName.
        /// </summary>
        public static int UnRegisterDeviceChangeEvent(string friendlyName, AgentNotifyPolicy notifyPolicy, bool noDelay = false)
        {
            var deviceChangeSubscriptionArgs = new DeviceChangeSubArgs();
            deviceChangeSubscriptionArgs.Devices = new DeviceChangeSubscription[] { new DeviceChangeSubscription() { FriendlyName = friendlyName } };

            return UnRegisterEvent(deviceChangeSubscriptionArgs, notifyPolicy, noDelay);
        }

        /// <summary>
        /// Builds one Devices entry per friendly name and sends them together; a null array throws
        /// before any request.
        /// </summary>
        public static int UnRegisterDeviceChangeEvents(string[] friendlyNames, AgentNotifyPolicy notifyPolicy, bool noDelay = false)
        {
            var deviceChangeSubscriptions = new List<DeviceChangeSubscription>();
            foreach (var friendlySubName in friendlyNames)
            {
                var subscription = new DeviceChangeSubscription() { FriendlyName = friendlySubName };
                deviceChangeSubscriptions.Add(subscription);
            }

            var deviceChangeSubArgs = new DeviceChangeSubArgs();
            deviceChangeSubArgs.Devices = deviceChangeSubscriptions.ToArray();

            return UnRegisterEvent(deviceChangeSubArgs, notifyPolicy, noDelay);
        }


        /// <summary>
        /// Registry change subscriptions live in Keys, and the args type is named
        /// RegistryChangeEventSubArgs, unlike the SubArgs naming used for the other kinds.
        /// </summary>
        public static int RegisterEvent(RegistryChangeEventSubArgs eventSubArgs, AgentNotifyPolicy notifyPolicy, bool noDelay = false)
        {
            return RegisterCustomEvent(new EventSubscription()
            {
                Name = "RegistryChangeEvent",
                SubscriptionArgsJson = eventSubArgs.ToJson(),
                NotifyPolicy = notifyPolicy,
                NoDelay = noDelay
            });
        }

        /// <summary>
        /// One registry subscription becomes the only element of Keys.
        /// </summary>
        public static int RegisterEvent(RegistryChangeSubscription registryChangeSubscription, AgentNotifyPolicy notifyPolicy, bool noDelay = false)
        {
            var registrySubscriptionArgs = new RegistryChangeEventSubArgs();
            registrySubscriptionArgs.Keys = new RegistryChangeSubscription[] { registryChangeSubscription };
            return RegisterEvent(registrySubscriptionArgs, notifyPolicy, noDelay);
        }

        public static int UnRegisterEvent(RegistryChangeEventSubArgs eventSubArgs, AgentNotifyPolicy notifyPolicy, bool noDelay = false)
        {
            return UnRegisterCustomEvent(new EventSubscription()
            {
                Name = "RegistryChangeEvent",
                SubscriptionArgsJson = eventSubArgs.ToJson(),
                NotifyPolicy = notifyPolicy,
                NoDelay = noDelay
            });
        }

        /// <summary>
        /// The one-item list is turned into an array, so the payload has the same single-element
        /// Keys shape as the array-based helpers.
        /// </summary>
        public static int UnregisterRegistryEvent(string friendlyName, AgentNotifyPolicy notifyPolicy, bool noDelay = false)
        {
            var subscriptions = new List<RegistryChangeSubscription>
            {
                new RegistryChangeSubscription() { FriendlyName = friendlyName }
            };
            return UnRegisterEvent(new RegistryChangeEventSubArgs() { Keys = subscriptions.ToArray() }, notifyPolicy, noDelay);
        }

        /// <summary>
        /// Adds one Keys entry per name and sends all of them in one UnRegisterEvent request. An
        /// empty array sends an empty Keys array.
        /// </summary>
        public static int UnregisterRegistryEvents(string[] friendlyNames, AgentNotifyPolicy notifyPolicy, bool noDelay = false)
        {
            var regSubscriptions = new List<RegistryChangeSubscription>();
            foreach (var friendlySubName in friendlyNames)
            {
                var subscription = new RegistryChangeSubscription() { FriendlyName = friendlySubName };
                regSubscriptions.Add(subscription);
            }
            return UnRegisterEvent(new RegistryChangeEventSubArgs() { Keys = regSubscriptions.ToArray() }, notifyPolicy, noDelay);
        }


        /// <summary>
        /// Scheduled-task subscriptions go in Schedules and are named by TaskName, not
        /// FriendlyName.
        /// </summary>
        public static int RegisterEvent(ScheduleSubArgs eventSubArgs, AgentNotifyPolicy notifyPolicy, bool noDelay = false)
        {
            return RegisterCustomEvent(new EventSubscription()
            {
                Name = "ScheduleEvent",
                SubscriptionArgsJson = eventSubArgs.ToJson(),
                NotifyPolicy = notifyPolicy,
                NoDelay = noDelay
            });
        }

        /// <summary>
        /// Wraps a single schedule into a one-element Schedules array.
        /// </summary>
        public static int RegisterEvent(ScheduleSubscription scheduleSubscription, AgentNotifyPolicy notifyPolicy, bool noDelay = false)
        {
            var scheduleSubscriptionArgs = new ScheduleSubArgs();
            scheduleSubscriptionArgs.Schedules = new ScheduleSubscription[] { scheduleSubscription };
            return RegisterEvent(scheduleSubscriptionArgs, notifyPolicy, noDelay);
        }

        public static int UnRegisterEvent(ScheduleSubArgs eventSubArgs, AgentNotifyPolicy notifyPolicy, bool noDelay = false)
        {
            return UnRegisterCustomEvent(new EventSubscription()
            {
                Name = "ScheduleEvent",
                SubscriptionArgsJson = eventSubArgs.ToJson(),
                NotifyPolicy = notifyPolicy,
                NoDelay = noDelay
            });
        }

        /// <summary>
        /// The entry carries only TaskName, so the task name is the only value sent for it.
        /// </summary>
        public static int UnRegisterScheduleEvent(string taskName, AgentNotifyPolicy notifyPolicy, bool noDelay = false)
        {
            var scheduleSubscriptionArgs = new ScheduleSubArgs();
            scheduleSubscriptionArgs.Schedules = new ScheduleSubscription[] { new ScheduleSubscription() { TaskName = taskName } };

            return UnRegisterEvent(scheduleSubscriptionArgs, notifyPolicy, noDelay);
        }

        /// <summary>
        /// For example, taskNames of {"a", "b"} yield one request whose Schedules array holds two
        /// entries with TaskName a and b. Duplicates are not removed.
        /// </summary>
        public static int UnRegisterScheduleEvents(string[] taskNames, AgentNotifyPolicy notifyPolicy, bool noDelay = false)
        {
            var scheduleSubscriptions = new List<ScheduleSubscription>();
            foreach (var taskName in taskNames)
            {
                var subscription = new ScheduleSubscription() { TaskName = taskName };
                scheduleSubscriptions.Add(subscription);
            }

            var scheduleSubArgs = new ScheduleSubArgs();
            scheduleSubArgs.Schedules = scheduleSubscriptions.ToArray();

            return UnRegisterEvent(scheduleSubArgs, notifyPolicy, noDelay);
        }


        /// <summary>
        /// The network and power kinds have no single-item or by-name helpers, so the caller builds
        /// the full args object. The event name is NetworkChangeEvent, although the args type is
        /// NetworkEventSubArgs.
        /// </summary>
        public static int RegisterEvent(NetworkEventSubArgs eventSubArgs, AgentNotifyPolicy notifyPolicy, bool noDelay = false)
        {
            return RegisterCustomEvent(new EventSubscription()
            {
                Name = "NetworkChangeEvent",
                SubscriptionArgsJson = eventSubArgs.ToJson(),
                NotifyPolicy = notifyPolicy,
                NoDelay = noDelay
            });
        }

        /// <summary>
        /// Unregisters with the same NetworkChangeEvent name used when registering.
        /// </summary>
        public static int UnRegisterEvent(NetworkEventSubArgs eventSubArgs, AgentNotifyPolicy notifyPolicy, bool noDelay = false)
        {
            return UnRegisterCustomEvent(new EventSubscription()
            {
                Name = "NetworkChangeEvent",
                SubscriptionArgsJson = eventSubArgs.ToJson(),
                NotifyPolicy = notifyPolicy,
                NoDelay = noDelay
            });
        }


        /// <summary>
        /// Power events are sent under the name PowerEvent, with the caller's args serialized
        /// unchanged.
        /// </summary>
        public static int RegisterEvent(PowerEventSubArgs eventSubArgs, AgentNotifyPolicy notifyPolicy, bool noDelay = false)
        {
            return RegisterCustomEvent(new EventSubscription()
            {
                Name = "PowerEvent",
                SubscriptionArgsJson = eventSubArgs.ToJson(),
                NotifyPolicy = notifyPolicy,
                NoDelay = noDelay
            });
        }

        /// <summary>
        /// Counterpart of the power register call, differing only in the command.
        /// </summary>
        public static int UnRegisterEvent(PowerEventSubArgs eventSubArgs, AgentNotifyPolicy notifyPolicy, bool noDelay = false)
        {
            return UnRegisterCustomEvent(new EventSubscription()
            {
                Name = "PowerEvent",
                SubscriptionArgsJson = eventSubArgs.ToJson(),
                NotifyPolicy = notifyPolicy,
                NoDelay = noDelay
            });
        }


        //WLAN
        public static int RegisterEvent(WlanEventSubArgs eventSubArgs, AgentNotifyPolicy notifyPolicy, bool noDelay = false)
        {
            // The WLAN name string is WlanNotificationEvent, which does not match the args type
            // name. The unregister call below uses the same literal.
            return RegisterCustomEvent(new EventSubscription()
            {
                Name = "WlanNotificationEvent",
                SubscriptionArgsJson = eventSubArgs.ToJson(),
                NotifyPolicy = notifyPolicy,
                NoDelay = noDelay
            });
        }

        /// <summary>
        /// Unregister counterpart for WLAN, passing the caller's args, notify policy and no-delay
        /// flag unchanged.
        /// </summary>
        public static int UnRegisterEvent(WlanEventSubArgs eventSubArgs, AgentNotifyPolicy notifyPolicy, bool noDelay = false)
        {
            return UnRegisterCustomEvent(new EventSubscription()
            {
                Name = "WlanNotificationEvent",
                SubscriptionArgsJson = eventSubArgs.ToJson(),
                NotifyPolicy = notifyPolicy,
                NoDelay = noDelay
            });
        }
    }
}
