/*
 * Declares three components that only hold UI references: a titled content list, one modification
 * row with its price, manufacturer, feature and comment texts plus modify and delete buttons, and
 * a room name label. None of them contains logic.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ContentListModification : MonoBehaviour
{
    public GameObject m_Content;

    public TextMeshProUGUI m_TitleText;
    public Image m_TitleIcon;

}

public class ModificationElement : MonoBehaviour
{
    public GameObject m_ModifInfo;
    public TextMeshProUGUI m_TypeModification;
    public TextMeshProUGUI m_ModificationPrice;
    public GameObject m_ButtonParent;

    public TextMeshProUGUI m_FabricantText;
    public TextMeshProUGUI m_CaracText;
    public TextMeshProUGUI m_CommentText;

    public Button m_ModifyButton;
    public Button m_DeleteButton;
}

public class ModificationPiece : MonoBehaviour
{
    public TextMeshProUGUI m_PieceName;
}
