/*
 * On the first Start of any ResumeFtue in the running process, looks up the event mapped to the
 * player's saved tutorial state; later instances only increase the static counter.
 */
using FullInspector;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

public class ResumeFtue : BaseBehavior {
    [SerializeField]
    private Dictionary<FtueStoreState.FTUEState, UnityEvent> DictionaryFtueEventList;
    public FtueScene[] FtueSceneManagerList;
    private static int CountRunTime = 0;

    [Inject]
    private PlayerProfile m_playerProfile;

    private void Start() {
        if (CountRunTime == 0) {
            UnityEvent ftueEvent = null;
            // Enum.IsDefined keeps stored values outside the enum from being used as lookup keys.
            if (Enum.IsDefined(typeof(FtueStoreState.FTUEState), (object)m_playerProfile.FtueState) && DictionaryFtueEventList.TryGetValue(m_playerProfile.FtueState, out ftueEvent)) {
            }
        }
        CountRunTime++;
    }

    private void Update() {
    }
}
