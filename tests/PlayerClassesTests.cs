/*
 * Tests three player-side components on bare GameObjects with no game scene: food bites, the power
 * gauge and the title fade. Private fields are filled by reflection with Set before the first
 * EngineLoop.Step, and Wait chains a callback after a coroutine so the test can tell when the fade
 * ended.
 */
using System.Collections;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("engine")]
public class PlayerClassesTests
{
  static void Set(object target, string field, object value)
  {
    // Public is among the flags, so Set reaches both public and private fields.
    target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
      .SetValue(target, value);
  }

  [Fact]
  public void EatFoodGivesTheLastBiteThenDestroysTheItem()
  {
    EngineLoop.Reset();
    GameObject food = new GameObject("food");
    js5ItemObject item = food.AddComponent<js5ItemObject>();
    Set(item, "_Heal", 20f);
    Set(item, "_Happy", 10f);
    Set(item, "_DDNP", 4f);
    // Two bites of 20 heal, 10 happy and 4 DDNP give half of each a bite: 10, 5 and 2.
    Set(item, "_Bites", 2);
    EngineLoop.Step();

    float heal = 0f, happy = 0f, ddnp = 0f;
    // The first bite returns true and the last returns false; the item is gone on the next step.
    Assert.True(item.EatFood(ref heal, ref happy, ref ddnp));
    // Zeroed so the asserted values come from the second bite alone.
    heal = happy = ddnp = 0f;
    Assert.False(item.EatFood(ref heal, ref happy, ref ddnp));
    Assert.Equal(10f, heal);
    Assert.Equal(5f, happy);
    Assert.Equal(2f, ddnp);
    EngineLoop.Step();
    Assert.True(food == null);
  }

  [Fact]
  public void GaugeFillAndColourFollowTheClampedLevel()
  {
    EngineLoop.Reset();
    Image bar = new GameObject("PowerGage", typeof(RectTransform)).AddComponent<Image>();
    GageScript gage = new GameObject("Player").AddComponent<GageScript>();
    Set(gage, "_Gage", bar);

    gage.SetColorGage(0.5f);
    Assert.Equal(0.5f, bar.fillAmount);
    // A level of 0.5 fills half the bar and colours it (0.5, 0.5, 0), halfway from green to red; 3
    // is clamped to 1, full and red.
    Assert.Equal(new Color(0.5f, 0.5f, 0f, 1f), bar.color);
    gage.SetColorGage(3f);
    Assert.Equal(1f, bar.fillAmount);
    Assert.Equal(Color.red, bar.color);
    gage.ResetGageValue();
    Assert.Equal(0f, bar.fillAmount);
    Assert.Equal(Color.green, bar.color);
    // Turning the gauge off deactivates the bar's GameObject.
    gage.GageEnabled = false;
    Assert.False(bar.gameObject.activeSelf);
  }

  [Fact]
  public void TitleFadeReachesItsTargetAndTheCoroutineEndsThen()
  {
    EngineLoop.Reset();
    GameObject panel = new GameObject("TitlePanel", typeof(RectTransform));
    Image cover = panel.AddComponent<Image>();
    TitleController title = panel.AddComponent<TitleController>();
    title.SetAlphaDirect(0f);
    Assert.Equal(0f, cover.color.a);

    bool done = false;
    // Wait sets done only after the fade coroutine has finished.
    title.StartCoroutine(Wait(title.StartCoroutine(title.cxSetAlpha(1f)), () => done = true));
    for (int i = 0; i < 15; i++) EngineLoop.Step();
    // After 15 steps the fade is about halfway; after 35 in all it is at 1 and the coroutine has
    // ended.
    Assert.InRange(cover.color.a, 0.4f, 0.6f);
    Assert.False(done);
    for (int i = 0; i < 20; i++) EngineLoop.Step();
    Assert.Equal(1f, cover.color.a);
    Assert.True(done);
  }

  static IEnumerator Wait(Coroutine co, System.Action then)
  {
    // Yielding a Coroutine suspends until that coroutine finishes.
    yield return co;
    then();
  }
}
