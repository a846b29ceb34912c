namespace PadAssist
{
    internal static partial class TerminalPad
    {
        // The session holds while its terminal stands, its own player still uses it, and the game is in a level;
        // players are the same by their native object, as two wrappers of one player are not the same wrapper.
        private static bool Alive(Session s)
        {
            var t = s.Terminal;
            if (t == null || t.WasCollected || s.Agent == null) return false;
            var user = t.m_localInteractionSource;
            return user != null && user.Pointer == s.Agent.Pointer &&
                GameStateManager.CurrentStateName == eGameStateName.InLevel;
        }
    }
}
