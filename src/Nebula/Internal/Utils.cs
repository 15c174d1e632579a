/*
 * Turns the integer status codes returned by the native library into a success flag. Any non-zero
 * code is logged to the Unity console with the "[NEBULA]" tag and the current stack trace.
 */
using System;
using UnityEngine;

namespace Nebula.Internal {
    public static class Utils {
        /// <summary>
        /// Library name shared by every DllImport in NebulaFactory, so all native entry points
        /// resolve against the same binary.
        /// </summary>
        public const string NebulaDLL = "nebulacore";

        private const int RESULT_OK = 0;
        private const int RESULT_ERR_FFI = 1;
        private const int RESULT_ERR_NULL_PTR = 2;
        private const int RESULT_ERR_DUPLICATE_KEY = 3;
        private const int RESULT_ERR_IO = 0x11;
        private const int RESULT_ERR_UNDEFINED = 0x12;


        // try to convert from a rust FFI result to a c# bool
        // will log errors automatically to unity's console based on error codes
        public static bool CheckRustResult(int status) {
            // Only zero counts as success; every other value, known or not, logs an error and
            // returns false.
            if (status == RESULT_OK) {
                return true;
            } else {
                switch (status) {
                    case RESULT_ERR_DUPLICATE_KEY:
                        LogError("couldn't add the value as duplicate keys aren't allowed");
                        break;
                    case RESULT_ERR_NULL_PTR:
                        LogError("a null pointer was given to the Rust FFI Layer");
                        break;
                    case RESULT_ERR_FFI:
                        LogError("something went wrong in the Rust FFI layer");
                        break;
                    case RESULT_ERR_IO:
                        LogError("something went wrong in rust related to encoding or I/O");
                        break;
                    case RESULT_ERR_UNDEFINED:
                        LogError("a value used in rust was undefined, don't forget to create all dependencies");
                        break;
                    // Codes outside the known set are still treated as failures, and the raw value
                    // is included in the message.
                    default:
                        LogError(
                            "something went wrong, but {0}, could not be recognised as a valid FFI return status code",
                            status);
                        break;
                }

                return false;
            }
        }


        public static void LogError(string message) {
            // Environment.StackTrace is captured here, so the logged trace also includes the
            // LogError frame itself above the real caller.
            UnityEngine.Debug.LogErrorFormat("[NEBULA] {0}\n{1}", message, Environment.StackTrace);
        }

        public static void LogError(string format, params object[] argv) {
            // string.Format throws FormatException if the format refers to more arguments than
            // argv supplies.
            var message = string.Format(format, argv);
            UnityEngine.Debug.LogErrorFormat("[NEBULA] {0}\n{1}", message, Environment.StackTrace);
        }
    }
} // namespace Nebula.Internal
