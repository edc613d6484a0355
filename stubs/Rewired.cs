// Stand-in for the Rewired input plug-in (namespace Rewired), not Rewired itself: the host sets up
// the players and, once a frame, the actions each one holds and its axis values.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public static class ReInput
    {
        public static readonly PlayerHelper players = new PlayerHelper();
    }

    public class PlayerHelper
    {
        private readonly List<Player> list = new List<Player>();

        public void Setup(int count)
        {
            list.Clear();
            for (int i = 0; i < count; i++)
                list.Add(new Player());
        }

        public Player GetPlayer(int playerId) => playerId >= 0 && playerId < list.Count ? list[playerId] : null;
    }

    public class Player
    {
        private readonly Held<string> buttons = new Held<string>();
        private IDictionary<string, float> axes = new Dictionary<string, float>();

        public void Hold(IEnumerable<string> actions, IDictionary<string, float> axisValues)
        {
            buttons.Set(actions);
            axes = axisValues;
        }

        public bool GetButton(string actionName) => buttons.Is(actionName);
        public bool GetButtonDown(string actionName) => buttons.Down(actionName);
        public bool GetButtonUp(string actionName) => buttons.Up(actionName);
        public float GetAxis(string actionName) => axes.TryGetValue(actionName, out float value) ? value : 0f;
    }
}
