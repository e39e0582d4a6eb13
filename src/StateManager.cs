/*
 * A persistent singleton, created on first use when none exists. It holds a mode (DEFAULT, LOAD or
 * REPLAY), a slot id, a replay script and a start script that defaults to "main".
 */
using UnityEngine;

public class StateManager : MonoBehaviour {
    private static StateManager instance;

    public static StateManager Instance {
        get {
            if (!instance) {
                var gameObject = new GameObject("StateManager");
                instance = gameObject.AddComponent<StateManager>();
                DontDestroyOnLoad(gameObject);
            }
            return instance;
        }
    }

    void Awake()
    {
        instance = this;
    }

	public enum MODE {
		DEFAULT = 0,
		LOAD = 1,
		REPLAY = 2,
	};
    public MODE mode;
    public int loadSlotId;
    public string replayScript;

    public string startScript = "main";
}
