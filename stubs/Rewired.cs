// Stand-in for the Rewired input package (not the package): ReInput.players.GetPlayer(id) gives a
// Player whose buttons and axes the host sets (SetButton, SetAxis); GetButtonDown is true only in
// the first frame after the press. The controller-template interfaces are empty, and
// TouchController is a component with its one flag.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public interface IControllerTemplate { }

    public interface IControllerTemplateAxis { }

    public static class ReInput
    {
        public static readonly PlayerHelper players = new PlayerHelper();

        public sealed class PlayerHelper
        {
            private readonly Dictionary<int, Player> byId = new Dictionary<int, Player>();

            public Player GetPlayer(int playerId)
            {
                if (!byId.TryGetValue(playerId, out Player player))
                    byId[playerId] = player = new Player(playerId);
                return player;
            }

            /// <summary>Stand-in only: every button released and every axis at rest.</summary>
            public void Reset()
            {
                foreach (Player player in byId.Values) player.Reset();
            }
        }
    }

    public class Player
    {
        public readonly int id;
        // The frame count at the moment each held button was pressed.
        private readonly Dictionary<string, int> pressedAt = new Dictionary<string, int>();
        private readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        internal Player(int id) { this.id = id; }

        /// <summary>Stand-in only: the host presses or releases a button between frames.</summary>
        public void SetButton(string name, bool down)
        {
            if (!down) pressedAt.Remove(name);
            else if (!pressedAt.ContainsKey(name)) pressedAt[name] = Time.frameCount;
        }

        /// <summary>Stand-in only: the host sets an axis, -1..1.</summary>
        public void SetAxis(string name, float value) { axes[name] = value; }

        internal void Reset()
        {
            pressedAt.Clear();
            axes.Clear();
        }

        public bool GetButton(string actionName) => pressedAt.ContainsKey(actionName);

        /// <summary>True during the first frame that runs after the press.</summary>
        public bool GetButtonDown(string actionName) =>
            pressedAt.TryGetValue(actionName, out int frame) && Time.frameCount == frame + 1;

        public float GetAxis(string actionName) => axes.TryGetValue(actionName, out float value) ? value : 0f;

        public float GetAxisRaw(string actionName) => GetAxis(actionName);
    }
}

namespace Rewired.ComponentControls
{
    public class TouchController : MonoBehaviour
    {
        public bool disableMouseInputWhenEnabled;
    }
}
