/*
 * Parses one label in the JSON form the server returns and checks what ParseOffset and ParseUv
 * derive from it. The assembly attribute makes xUnit run every test class one after another, since
 * sessions share static state such as PlayerHost, MIVATIXManager.instance and
 * EventSystem.pointerOverUI.
 */
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LabelTests
{
    // Une étiquette telle que ReadLabel.php la renvoie : décalages d'UV, étiquettes liées, UV sauvegardés et position.
    [Fact]
    public void ServerLabelIsParsedIntoOffsetsLinksUvAndPosition()
    {
        // Offset pairs split on "~" and "/", and empty pieces give no entry, so "0.5/0.25~~1/2~"
        // yields two offsets. The non-numeric "x" in linkedLabel is dropped, which leaves 4 and 7.
        Label label = JsonUtility.FromJson<Label>("{\"id\":\"12\",\"name\":\"Mur_SEJ\",\"type\":1,\"UV_offset\":\"0.5/0.25~~1/2~\","
            + "\"linkedLabel\":\"4/x/7\",\"uv_saved\":\"1/2/3~0/90/0~1/1/1\",\"position\":\"1.5/2/-3\",\"surface\":12.5}");

        label.ParseOffset();
        label.ParseUv();

        Assert.Equal(12, label.id);
        Assert.Equal(new[] { new Vector2(0.5f, 0.25f), new Vector2(1f, 2f) }, label.offsetList);
        Assert.Equal(new[] { 4, 7 }, label.linkedList);
        Assert.True(label.uv_transform._Set);
        Assert.Equal(new Vector3(0f, 90f, 0f), label.uv_transform._Rot);
        // The stored position has x at 1.5, but GetPosition returns it negated as -1.5.
        Assert.Equal(new Vector3(-1.5f, 2f, -3f), label.GetPosition());
    }
}
