/*
 * Checks that QuestHorizontalList sets its layout group's spacing and its own width from how many
 * items are active. Build makes a 610 by 240 scroll area holding four 180-wide items at spacing
 * 20, with spaceForTwo set to 60. Each test then turns items off or on and calls FixList.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class QuestHorizontalListTests : GameTest
{
    QuestHorizontalList list;
    RectTransform scroll;
    HorizontalLayoutGroup group;
    GameObject[] items = new GameObject[4];

    void Build()
    {
        Engine.LoadScene(() =>
        {
            GameObject scrollObj = Make("QuestProtoScrollRect", null);
            scroll = (RectTransform)scrollObj.transform;
            scroll.sizeDelta = new Vector2(610, 240);
            GameObject listObj = Make("QuestProtoList", scrollObj, typeof(HorizontalLayoutGroup));
            group = listObj.GetComponent<HorizontalLayoutGroup>();
            group.spacing = 20;
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = Make("Item" + i, listObj);
                ((RectTransform)items[i].transform).sizeDelta = new Vector2(180, 180);
            }
            list = scrollObj.AddComponent<QuestHorizontalList>();
            list.spaceForTwo = 60;
        });
    }

    [Fact]
    public void ExactlyTwoActiveItemsGetTheWiderSpacing()
    {
        Build();
        items[2].SetActive(false);
        items[3].SetActive(false);

        list.FixList();

        Assert.Equal(60f, group.spacing);
        // Two active items at spacing 60 need 180 + 60 + 180 = 420, so the width follows the
        // content while the height stays at 240.
        Assert.Equal(180 + 60 + 180, scroll.sizeDelta.x, 3);
        Assert.Equal(240f, scroll.sizeDelta.y);
        Assert.Empty(errors);
    }

    [Fact]
    public void OtherCountsRestoreTheSpacingAndWidthIsCappedAtMaxWidth()
    {
        Build();
        items[2].SetActive(false);
        items[3].SetActive(false);
        list.FixList();
        items[2].SetActive(true);
        items[3].SetActive(true);

        // The earlier call switched to the wider spacing, so with four items this call must
        // restore 20. Four items would need 4 × 180 + 3 × 20 = 780, which is cut down to 610.
        list.FixList();

        Assert.Equal(20f, group.spacing);
        Assert.Equal(610f, scroll.sizeDelta.x);
        Assert.Empty(errors);
    }
}
