/*
 * Lays out a row of UI images in pages of m_CountImage slots and moves through them one page at a
 * time with the arrow buttons. curentID holds the index of the first image on the shown page, or
 * -1 when no page is chosen. Update reads curentID every frame to show or hide each arrow, and
 * MoveCarousel changes it before repositioning every image. Layout runs in coroutines that wait
 * for the end of the frame, so the container's rect is current. ClearCarousel empties the row and
 * locks the arrows.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using DG.Tweening;

public class Carousel : MonoBehaviour {
    public readonly string m_GetFolderContentPhp = "library/phps/unity/client/GetRender360.php";
    public Button m_LeftButton;
    public Button m_RightButton;

    public TextMeshProUGUI m_Placeholder;

    public UnityEngine.UI.Image m_OverridedImage;

    public List<UnityEngine.UI.Image> m_ListImage = new List<UnityEngine.UI.Image>();

    public GameObject m_ImagePrefab;

    public int curentID = -1;

    public bool arrowLock = true;

    public int m_CountImage = 1;

    public int spwanTest;

    void Start() {
        m_Placeholder.gameObject.SetActive(false);

        // Each AlignImage started here waits until the end of the frame and then lays out the
        // whole list, so the last one sees every spawned image.
        if (spwanTest != 0) {
            for (int i = 0; i < spwanTest; i++) {
                GameObject render360 = Instantiate(m_ImagePrefab, transform);
                m_ListImage.Add(render360.GetComponent<UnityEngine.UI.Image>());

                StartCoroutine(AlignImage());
            }
        }
    }

    void Update() {
        if (arrowLock) {
            m_LeftButton.gameObject.SetActive(false);
            m_RightButton.gameObject.SetActive(false);
        } else {
            if (curentID == 0 || curentID == -1) {
                m_LeftButton.gameObject.SetActive(false);
            } else {
                m_LeftButton.gameObject.SetActive(true);
            }

            // With 5 images, m_CountImage 3 and curentID 3, the test 3 + 3 >= 5 is true, so the
            // right arrow is hidden because no further page exists.
            if (curentID + m_CountImage >= m_ListImage.Count || curentID == -1) {
                m_RightButton.gameObject.SetActive(false);
            } else {
                m_RightButton.gameObject.SetActive(true);
            }
        }
    }

    public void ToggleCarousel(bool toggle) {
        // Showing the carousel needs at least one image. Otherwise even toggle true takes the
        // hidden branch and makes m_OverridedImage opaque.
        if (toggle == true && m_ListImage.Count > 0) {
            arrowLock = false;
            GetComponent<CanvasGroup>().alpha = 1;
            m_OverridedImage.color = new UnityEngine.Color(1, 1, 1, 0);
        } else {
            arrowLock = true;
            GetComponent<CanvasGroup>().alpha = 0;
            m_OverridedImage.color = new UnityEngine.Color(1, 1, 1, 1);
            m_LeftButton.gameObject.SetActive(false);
            m_RightButton.gameObject.SetActive(false);
        }
    }

    public void InitiateFromFolder(string path) {
        ClearCarousel();
    }

    public void ClearCarousel() {
        GetComponent<CanvasGroup>().alpha = 0;
        arrowLock = true;
        for (int i = 0; i < m_ListImage.Count; i++) {
            // Sprites are Unity objects separate from the Image components that hold them, so each
            // one is destroyed explicitly before the children are cleared.
            Destroy(m_ListImage[i].sprite);
        }
        elronor.Tools.ClearChildrens(transform);
        m_ListImage.Clear();
    }

    public IEnumerator AlignImage() {
        RectTransform rct = GetComponent<RectTransform>();

        yield return new WaitForEndOfFrame();

        float containerWidth = rct.rect.width;
        float containerHeight = rct.rect.height;

        for (int i = 0; i < m_ListImage.Count; i++) {
            RectTransform rect = m_ListImage[i].GetComponent<RectTransform>();

            // With a 900-wide container and m_CountImage 3, image 4 gets offsetMin.x 300 * 4 =
            // 1200. The sizeDelta set below then makes each image 300 wide and as tall as the
            // container.
            rect.offsetMin = new Vector2(containerWidth / m_CountImage * i, 0);
            rect.offsetMax = new Vector2(containerWidth * (i / m_CountImage), 0);

            rect.sizeDelta = new Vector3(containerWidth / m_CountImage, containerHeight);
        }
        yield return 0;
    }

    public void MoveCarousel(int direction) {
        curentID += direction * m_CountImage;

        StartCoroutine(InnerMoveCarousel(direction));
    }

    private IEnumerator InnerMoveCarousel(int direction) {
        RectTransform rct = GetComponent<RectTransform>();

        yield return new WaitForEndOfFrame();

        float containerWidth = rct.rect.width;
        float containerHeight = rct.rect.height;

        for (int i = 0; i < m_ListImage.Count; i++) {
            RectTransform rect = m_ListImage[i].GetComponent<RectTransform>();

            // This is the same layout shifted by the start of the current page: with curentID 3,
            // image 4 gets offsetMin.x 300 * (4 - 3) = 300 in a 900-wide container.
            rect.offsetMin = new Vector2(containerWidth / m_CountImage * (i - curentID), 0);
            rect.offsetMax = new Vector2(containerWidth * (i - curentID), 0);

            rect.sizeDelta = new Vector3(containerWidth / m_CountImage, containerHeight);
        }
        yield return 0;
    }
}
