/*
 * Owns one native platform handle, created and initialised with an endpoint and the Android
 * activity when the factory is constructed. Raw C# values (bools, ints, floats, strings, byte
 * arrays, arrays, string-keyed dictionaries) are converted recursively into NebulaArray, NebulaMap
 * or NebulaEvent values. Events are then passed with the handle to the native send and flush
 * calls. Every native status is routed through Utils.CheckRustResult, and the handle is destroyed
 * once, by Dispose or by the finalizer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Nebula.Internal;
using Nebula.Values;
using UnityEngine;

namespace Nebula {
    public sealed class NebulaFactory : IDisposable {
        /// <summary>
        /// Native entry points; the int results are status codes meant for Utils.CheckRustResult.
        /// </summary>
        [DllImport(Nebula.Internal.Utils.NebulaDLL, EntryPoint = "nebula_platform_new")]
        private static extern IntPtr nebula_platform_new();

        [DllImport(Nebula.Internal.Utils.NebulaDLL, EntryPoint = "nebula_platform_destroy")]
        private static extern int nebula_platform_destroy(IntPtr ptr);

        [DllImport(Nebula.Internal.Utils.NebulaDLL, EntryPoint = "nebula_platform_initialise")]
        private static extern int nebula_platform_initialise(IntPtr pimpl, [MarshalAs(UnmanagedType.LPStr)] string endpoint, IntPtr ptr);

        [DllImport(Nebula.Internal.Utils.NebulaDLL, EntryPoint = "nebula_event_send")]
        private static extern int nebula_event_send(IntPtr ptr, IntPtr platform);

        [DllImport(Nebula.Internal.Utils.NebulaDLL, EntryPoint = "nebula_events_flush")]
        private static extern int nebula_events_flush(IntPtr platform);


        /// <summary>
        /// Zero means the platform was never created or has already been destroyed; Dispose relies
        /// on this to avoid double destruction.
        /// </summary>
        private IntPtr m_PlatformHandle;


        public NebulaFactory(string endpoint) {
            this.m_PlatformHandle = nebula_platform_new();
            // When creation fails the constructor stops here, leaving the handle zero, so Dispose
            // later has nothing to destroy.
            if (this.m_PlatformHandle == IntPtr.Zero) {
                Nebula.Internal.Utils.LogError("couldn't create rust platform object");
                return;
            }

            IntPtr activity;
            // Reads the static UnityPlayer.currentActivity field through JNI to get the running
            // Android activity for the native layer.
            IntPtr unityPlayerClass = AndroidJNI.FindClass("com/unity3d/player/UnityPlayer");
            IntPtr activityField = AndroidJNI.GetStaticFieldID(unityPlayerClass, "currentActivity", "Landroid/app/Activity;");
            activity = AndroidJNI.GetStaticObjectField(unityPlayerClass, activityField);

            nebula_platform_initialise(this.m_PlatformHandle, endpoint, activity);
        }

        /// <summary>
        /// The finalizer calls Dispose so the native handle is released even if the owner never
        /// disposes; because the handle is zeroed on the first call, a later finalizer run does
        /// nothing.
        /// </summary>
        ~NebulaFactory() {
            this.Dispose();
        }

        public void Dispose() {
            // The handle is cleared whatever status destroy returns, so a failed destroy is only
            // logged and never retried.
            if (this.m_PlatformHandle != IntPtr.Zero) {
                Nebula.Internal.Utils.CheckRustResult(nebula_platform_destroy(this.m_PlatformHandle));
                this.m_PlatformHandle = IntPtr.Zero;
            }
        }

        /* create */
        public NebulaArray CreateArray() {
            return new NebulaArray();
        }

        /// <summary>
        /// Converts each element in order: it is first replaced by ToAnalyticsValue if it
        /// implements IAnalyticsSerialisable, then dispatched on its runtime type. Ints widen to
        /// long and floats to double, and nested arrays and dictionaries recurse. For example, {1,
        /// 2.5f, "a"} becomes long 1, double 2.5 and string "a".
        /// </summary>
        public NebulaArray CreateArray(Array raw) {
            var array = new NebulaArray();
            for (int i = 0; i < raw.Length; ++i) {
                object rawentry = raw.GetValue(i);
                // This conversion runs before the type checks, so a serialisable object may return
                // any supported type, including a nested array or dictionary.
                if (rawentry is IAnalyticsSerialisable) {
                    rawentry = ((IAnalyticsSerialisable) rawentry).ToAnalyticsValue();
                }


                bool feedback;

                if (rawentry is bool) {
                    feedback = array.Add((bool) rawentry);
                } else if (rawentry is long || rawentry is int) {
                    var value = Convert.ToInt64(rawentry);
                    feedback = array.Add(value);
                } else if (rawentry is double || rawentry is float) {
                    var value = Convert.ToDouble(rawentry);
                    feedback = array.Add(value);
                } else if (rawentry is string) {
                    var value = Convert.ToString(rawentry);
                    feedback = array.Add(value);
                } else if (rawentry is byte[]) {
                    feedback = array.Add((byte[]) rawentry);
                } else if (rawentry is Array) {
                    feedback = array.Add(this.CreateArray((Array) rawentry));
                } else if (rawentry is IDictionary<string, object>) {
                    var value = this.CreateMap((IDictionary<string, object>) rawentry);
                    feedback = array.Add(value);
                } else if (rawentry is NebulaArray) {
                    feedback = array.Add((NebulaArray) rawentry);
                } else if (rawentry is NebulaMap) {
                    feedback = array.Add((NebulaMap) rawentry);
                } else {
                    var reason =
                        $"couldn't create nebula array from raw array as value-type `{rawentry.GetType()}` is not supported";
                    throw new Exception(reason);
                }

                // A rejected Add also aborts, and the exception names the element's index.
                if (!feedback) {
                    var reason = $"couldn't create nebula array from raw array as value #{i} wasn't added successfully";
                    throw new Exception(reason);
                }
            }

            return array;
        }


        public NebulaMap CreateMap() {
            return new NebulaMap();
        }

        /// <summary>
        /// Uses the same conversion rules as CreateArray, but keyed. A null value is stored as the
        /// string "??" so the key is still present.
        /// </summary>
        public NebulaMap CreateMap(IDictionary<string, object> raw) {
            var map = new NebulaMap();
            foreach (var rawentry in raw) {
                object value = rawentry.Value;
                if (value == null) {
                    value = "??";
                }

                if (value is IAnalyticsSerialisable) {
                    value = ((IAnalyticsSerialisable) value).ToAnalyticsValue();
                }

                bool feedback;

                if (value is bool) {
                    feedback = map.Add(rawentry.Key, (bool) value);
                } else if (value is long || value is int) {
                    var v = Convert.ToInt64(value);
                    feedback = map.Add(rawentry.Key, v);
                } else if (value is double || value is float) {
                    var v = Convert.ToDouble(value);
                    feedback = map.Add(rawentry.Key, v);
                } else if (value is string) {
                    var v = Convert.ToString(value);
                    feedback = map.Add(rawentry.Key, v);
                } else if (value is byte[]) {
                    feedback = map.Add(rawentry.Key, (byte[]) value);
                } else if (value is Array) {
                    feedback = map.Add(rawentry.Key, this.CreateArray((Array) value));
                } else if (value is IDictionary<string, object>) {
                    var v = this.CreateMap((IDictionary<string, object>) value);
                    feedback = map.Add(rawentry.Key, v);
                } else if (value is NebulaArray) {
                    feedback = map.Add(rawentry.Key, (NebulaArray) value);
                } else if (value is NebulaMap) {
                    feedback = map.Add(rawentry.Key, (NebulaMap) value);
                } else {
                    var reason =
                        $"couldn't create map from raw dictionary as value-type `{value.GetType()}` is not supported";
                    throw new Exception(reason);
                }


                // The first rejected key ends the conversion by throwing, and the map built so far
                // is not returned.
                if (!feedback) {
                    var reason =
                        $"couldn't create map from raw dictionary as value with key '{rawentry.Key}' wasn't added successfully";
                    throw new Exception(reason);
                }
            }

            return map;
        }


        public NebulaEvent CreateEvent() {
            return new NebulaEvent();
        }

        /// <summary>
        /// Sends the event's unwrapped native value together with this factory's platform handle;
        /// the result is true only for a zero status.
        /// </summary>
        public bool SendEvent(NebulaEvent e) {
            return Nebula.Internal.Utils.CheckRustResult(nebula_event_send(e.Unwrap(), this.m_PlatformHandle));
        }

        /// <summary>
        /// Builds an event from the dictionary by writing one property per entry with the same
        /// conversions as CreateMap, then sends it. Unlike CreateMap, a value of unsupported type
        /// does not throw: the property is written as the string "xxx".
        /// </summary>
        public bool SendEvent(Dictionary<string, object> raw) {
            var e = this.CreateEvent();
            foreach (var rawentry in raw) {
                object value = rawentry.Value;
                if (value == null) {
                    value = "??";
                }

                if (value is IAnalyticsSerialisable) {
                    value = ((IAnalyticsSerialisable) value).ToAnalyticsValue();
                }

                bool feedback;

                if (value is bool) {
                    feedback = e.WriteProperty(rawentry.Key, (bool) value);
                } else if (value is long || value is int) {
                    var v = Convert.ToInt64(value);
                    feedback = e.WriteProperty(rawentry.Key, v);
                } else if (value is double || value is float) {
                    var v = Convert.ToDouble(value);

                    feedback = e.WriteProperty(rawentry.Key, v);
                } else if (value is string) {
                    var v = Convert.ToString(value);
                    feedback = e.WriteProperty(rawentry.Key, v);
                } else if (value is byte[]) {
                    feedback = e.WriteProperty(rawentry.Key, (byte[]) value);
                } else if (value is Array) {
                    feedback = e.WriteProperty(rawentry.Key, this.CreateArray((Array) value));
                } else if (value is IDictionary<string, object>) {
                    var v = this.CreateMap((IDictionary<string, object>) value);
                    feedback = e.WriteProperty(rawentry.Key, v);
                } else if (value is NebulaArray) {
                    feedback = e.WriteProperty(rawentry.Key, (NebulaArray) value);
                } else if (value is NebulaMap) {
                    feedback = e.WriteProperty(rawentry.Key, (NebulaMap) value);
                } else {
                    var reason =
                        $"couldn't send event based on the given raw dictionary as value-type `{value.GetType()}` is not supported";
                    feedback = e.WriteProperty(rawentry.Key, "xxx");
                }


                // A failed property write throws before anything is sent, so a partly written
                // event is never passed to the native layer.
                if (!feedback) {
                    var reason =
                        $"couldn't send event based on the given raw dictionary as value with key '{rawentry.Key}' wasn't added successfully";
                    throw new Exception(reason);
                }
            }

            return this.SendEvent(e);
        }

        /// <summary>
        /// Asks the native layer to flush events it has queued for this platform; the status is
        /// logged and returned as a bool.
        /// </summary>
        public bool FlushEvents() {
            return Nebula.Internal.Utils.CheckRustResult(nebula_events_flush(this.m_PlatformHandle));
        }
    } // NebulaFactory
} // namespace Nebula
