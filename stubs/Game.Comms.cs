// Stands in for the game's communication menu: the HUD's PUI_CommunicationMenu with its line buttons, the menu behind it
// with its controller, and the tree of CommunicationNode it walks.
using Il2CppInterop.Runtime.InteropTypes;
using TMPro;
using UnityEngine;

namespace Player
{
    // A category (its lines below) or a line to say (no lines below).
    public partial class CommunicationNode : Il2CppObjectBase
    {
        public string m_text;
        public System.Collections.Generic.List<CommunicationNode> m_children;
        public bool IsLastNode => m_children == null;
    }

    public partial class CommunicationController : Il2CppObjectBase
    {
        public CommunicationNode m_root;
        public CommunicationNode CurrentNode { get; set; }
    }

    public partial class CommunicationMenu : Il2CppObjectBase
    {
        public bool Enabled = true;
        public CommunicationController m_controller;
        public void PlayHighlightSound() { }
        public void PlayConfirmSound() { }
    }
}

public partial class PUI_CommunicationButton : MonoBehaviour
{
    public Player.CommunicationNode m_node;
    public string m_textOrg;
    public TextMeshPro m_lineText;
}

public partial class PUI_CommunicationMenu : MonoBehaviour
{
    // What a said line goes to (the game's chat); the host prints it.
    public static System.Action<string> OnSay;

    public Player.CommunicationMenu m_menu;
    public TextMeshPro m_title;
    public bool m_active;
    public Il2CppSystem.Collections.Generic.List<PUI_CommunicationButton> m_buttons = new();
    public int m_lastActiveButtonIndex = -1;
    public int m_highlightedButtonIndex = -1;

    // Opened on the first lines with nothing highlighted, or closed.
    public void SetActive(bool active)
    {
        m_active = active;
        gameObject.SetActive(active);
        if (!active || m_menu?.m_controller == null) return;
        m_menu.m_controller.CurrentNode = m_menu.m_controller.m_root;
        TryUpdateCategoryButtons();
        m_highlightedButtonIndex = -1;
        if (m_title != null) m_title.text = Localization.Text.Get(1467);
    }

    // A button for each line of the current node, the first highlighted; the rest hidden.
    public bool TryUpdateCategoryButtons()
    {
        var node = m_menu?.m_controller?.CurrentNode;
        var lines = node?.m_children ?? new();
        for (int i = m_buttons.Count; i < lines.Count; i++)
        {
            var go = new GameObject("line " + (i + 1));
            go.transform.SetParent(transform, false);
            var b = go.AddComponent<PUI_CommunicationButton>();
            b.m_lineText = go.AddComponent<TextMeshPro>();
            m_buttons.Add(b);
        }
        for (int i = 0; i < m_buttons.Count; i++)
        {
            var b = m_buttons[i];
            b.gameObject.SetActive(i < lines.Count);
            b.m_node = i < lines.Count ? lines[i] : null;
            b.m_textOrg = b.m_node?.m_text ?? "";
            b.m_lineText.text = i < lines.Count ? $"{i + 1}. {b.m_textOrg}" : "";
        }
        m_lastActiveButtonIndex = lines.Count - 1;
        m_highlightedButtonIndex = lines.Count > 0 ? 0 : -1;
        return lines.Count > 0;
    }

    public void SetHighlight(int index) => m_highlightedButtonIndex = index;

    public void SetTitleTextFromCategory(Player.CommunicationNode node)
    {
        if (m_title != null) m_title.text = node.m_text.ToUpperInvariant();
    }

    // The game's confirm: a line is said and the menu ends, a category opens.
    public void MoveNext(int index)
    {
        var node = index >= 0 && index < m_buttons.Count ? m_buttons[index].m_node : null;
        if (node == null) return;
        if (node.IsLastNode)
        {
            OnSay?.Invoke(node.m_text);
            SetActive(false);
            return;
        }
        m_menu.m_controller.CurrentNode = node;
        TryUpdateCategoryButtons();
        SetTitleTextFromCategory(node);
    }
}
