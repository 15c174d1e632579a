/*
 * Fetches energy tariff values from a remote engagement request and moves the player's stored
 * tariffs onto them. Update polls every frame until the network is reachable and the analytics SDK
 * has started, then sends a single EnergyTariffData request. The callback parses baseRateTariff
 * and baseMaxTariff into static fields read through BaseRateTariff and BaseMaxTariff, which return
 * 0 until then.
 */
using Zenject;
using System.Collections.Generic;
using BRIBERO;

using UnityEngine;

public class EnergyTariffABTest : MonoBehaviour
{
    public static int BaseRateTariff()
    {
        return m_baseRateTariff;
    }

    public static int BaseMaxTariff()
    {
        return m_baseMaxTariff;
    }

    /// <summary>
    /// Static, so the static getters and every instance share the last values received.
    /// </summary>
    private static int m_baseRateTariff = 0;
    private static int m_baseMaxTariff = 0;
    bool m_initialised;
    bool m_initialising;

    [Inject] PlayerProfile m_playerProfile;

    private void Update()
    {
        if (Application.internetReachability != NetworkReachability.NotReachable &&
            !m_initialised &&
            !m_initialising)
        {
            if (DeltaDNA.DDNA.Instance.HasStarted)
            {
                m_initialising = true;
                DeltaDNA.Engagement e = new DeltaDNA.Engagement("EnergyTariffData");

                DeltaDNA.DDNA.Instance.RequestEngagement(e, response =>
                {
                    object parameters;

                    if (response != null && response.TryGetValue("parameters", out parameters))
                    {
                        var parametersDict = parameters as Dictionary<string, object>;

                        object baseRateTariff = 0;
                        bool hasBaseRate = false;
                        if (parametersDict.TryGetValue("baseRateTariff", out baseRateTariff))
                        {
                            // ToString followed by TryParse accepts a numeric or a string value. A
                            // failed parse sets the field to 0 and leaves the flag false, so no
                            // reset happens.
                            hasBaseRate = int.TryParse(baseRateTariff.ToString(), out m_baseRateTariff);
                        }

                        object baseMaxTariff = 0;
                        bool hasBaseMax = false;
                        if (parametersDict.TryGetValue("baseMaxTariff", out baseMaxTariff))
                        {
                            hasBaseMax = int.TryParse(baseMaxTariff.ToString(), out m_baseMaxTariff);
                        }

                        // Marked done as soon as a parameters block arrives, even if one or both
                        // values were missing.
                        m_initialised = true;

                        int currentRate;
                        int currentMax;
                        m_playerProfile.GetEnergyTariffs(out currentRate, out currentMax);

                        // Rate is compared in whole steps of 2 and max in steps of 3, so
                        // differences inside one step are ignored.
                        int hardCurrentRateModuleSize = 2;
                        int hardCurrentMaxModuleSize = 3;

                        int currentRateModules = currentRate / hardCurrentRateModuleSize;
                        int currentMaxModules = currentMax / hardCurrentMaxModuleSize;

                        int baseRateTariffModules = m_baseRateTariff / hardCurrentRateModuleSize;
                        int baseMaxTariffModules = m_baseMaxTariff / hardCurrentMaxModuleSize;

                        // If the server has served up new tariffs then reset the players values
                        // to use the new settings.

                        if (hasBaseRate && hasBaseMax &&
                            (currentRateModules != baseRateTariffModules ||
                             currentMaxModules != baseMaxTariffModules))
                        {
                            // Example: currentRate 7 is 3 steps and a base of 10 is 5, giving 7 +
                            // (5 - 3) * 2 = 11. The leftover 1 is kept and the step count matches
                            // the base. When only max differs, rate works out to its current
                            // value.
                            int newRate =
                                    currentRate + ((baseRateTariffModules - currentRateModules) * hardCurrentRateModuleSize);

                            int newMax =
                                    currentMax + ((baseMaxTariffModules - currentMaxModules) * hardCurrentMaxModuleSize);

                            m_playerProfile.SetEnergyTariffs(newRate, newMax);
                        }
                    }
                });
            }
        }
    }
}
