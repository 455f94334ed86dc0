/*
 * Exercises the NGUI helper components against the host's simulated screen, touches, keys, mouse
 * and frame stepping. Each test builds only the objects a component needs, steps enough frames for
 * its tweens to finish, and compares transforms, sizes or colours with expected numbers. The
 * screen defaults to 1024x768, and one test changes it, so Dispose restores it first and then
 * asserts that no engine errors were logged.
 */
using System.Reflection;
using UnityEngine;
using Xunit;

public class UiHelperTests : TestHost
{
    public override void Dispose()
    {
        // The screen is reset before the assert, so a failing check still leaves the next test
        // with the default screen.
        Screen.width = 1024;
        Screen.height = 768;
        try
        {
            Assert.Empty(Engine.Errors);
        }
        finally
        {
            base.Dispose();
        }
    }

    static T Child<T>(GameObject parent, string name) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go.AddComponent<T>();
    }

    static Touch Finger(float x)
    {
        // y 384 is the middle of the 768-pixel screen, so the touches differ only in x.
        return new Touch { position = new Vector2(x, 384) };
    }

    [Fact]
    public void MapZoomFollowsPinchDoubleClickButtonsKeysAndMouse()
    {
        GameObject map = new GameObject("Map");
        map.AddComponent<TweenScale>();
        Zoomer zoomer = map.AddComponent<Zoomer>();
        Engine.Step();
        // Two fingers 400 pixels apart pinch to 100 apart, and 35 frames let the scale tween
        // settle at 0.5.
        Input.SetTouches(Finger(312), Finger(712));
        Engine.Step();
        Input.SetTouches(Finger(462), Finger(562));
        Engine.Step(35);
        Assert.Equal(new Vector3(0.5f, 0.5f, 1f), map.transform.localScale);

        Input.SetTouches();
        map.SendMessage("OnDoubleClick");
        Engine.Step(35);
        Assert.Equal(Vector3.one, map.transform.localScale);
        // ZoomOut divides the zoom by 1.0905 and the period key divides it once more, giving
        // 1/1.0905²; comma multiplies by 1.0905 again.
        zoomer.ZoomOut();
        Input.PressKey("period");
        Engine.Step();
        Assert.Equal(1f / (1.0905f * 1.0905f), zoomer.Zoom, 4);
        Input.PressKey("comma");
        Engine.Step();
        Assert.Equal(1f / 1.0905f, zoomer.Zoom, 4);

        Input.mousePosition = new Vector3(712, 384, 0);
        // Holding the middle button and moving 50 pixels left scales the zoom by 0.75.
        Input.SetMouseButton(2, true);
        Engine.Step();
        Input.mousePosition = new Vector3(662, 384, 0);
        Engine.Step();
        Assert.Equal(0.75f / 1.0905f, zoomer.Zoom, 4);
        Input.SetMouseButton(2, false);
        // After release, further mouse movement leaves the zoom unchanged.
        Engine.Step(2);
        Input.mousePosition = new Vector3(612, 384, 0);
        Engine.Step();
        Assert.Equal(0.75f / 1.0905f, zoomer.Zoom, 4);
    }

    // A 200x200 view over one widget of the given size and place.
    static UIScrollView ScrollView(float contentX, int contentHeight)
    {
        GameObject go = new GameObject("ScrollView");
        go.SetActive(false);
        // The clip region is 200x200 and centred on the panel; each test places and sizes the
        // content.
        go.AddComponent<UIPanel>().baseClipRegion = new Vector4(0, 0, 200, 200);
        UIScrollView view = go.AddComponent<UIScrollView>();
        UIWidget content = Child<UIWidget>(go, "Content");
        content.height = contentHeight;
        content.transform.localPosition = new Vector3(contentX, 0, 0);
        return view;
    }

    [Fact]
    public void AutoScrollWaitsScrollsToTheEndAndStopsForADrag()
    {
        UIScrollView view = ScrollView(0, 600);
        view.gameObject.AddComponent<AutoScroll>();
        view.gameObject.SetActive(true);
        // With 600 of content in a 200 view, the scroll starts at -200 and, after its wait,
        // travels 400 to end at 200.
        Engine.Step(55);
        Assert.Equal(-200f, view.transform.localPosition.y, 2);
        Engine.Step(250);
        Assert.Equal(200f, view.transform.localPosition.y, 2);

        // Re-enabling the view restarts the scroll from -200.
        view.gameObject.SetActive(false);
        view.gameObject.SetActive(true);
        Assert.Equal(-200f, view.transform.localPosition.y, 2);
        Engine.Step(70);
        // A press and drag during the scroll stops it: the position taken after release is past
        // -200 and does not move in the next 30 frames.
        view.SendMessage("OnPress", true);
        view.SendMessage("OnDrag", Vector2.zero);
        Engine.Step();
        view.SendMessage("OnPress", false);
        float y = view.transform.localPosition.y;
        Engine.Step(30);
        Assert.True(y > -200f && y == view.transform.localPosition.y);
    }

    [Fact]
    public void AutoFitScrollViewPullsStrayContentBackAfterItsDelay()
    {
        UIScrollView view = ScrollView(500, 100);
        view.gameObject.AddComponent<AutoFitScrollView>();
        view.gameObject.SetActive(true);
        // Nothing moves on the first frame. After the delay the view shifts by -450, which brings
        // the content at x 500 back to x 50.
        Engine.Step();
        Assert.Equal(Vector3.zero, view.transform.localPosition);
        Engine.Step(5);
        Assert.Equal(new Vector3(-450, 0, 0), view.transform.localPosition);
    }

    static T Widget<T>(int width, int height) where T : UIWidget
    {
        T widget = new GameObject(typeof(T).Name).AddComponent<T>();
        widget.width = width;
        widget.height = height;
        return widget;
    }

    static Transform Marker(float x, float y)
    {
        Transform t = new GameObject("Marker").transform;
        t.position = new Vector3(x, y, 1);
        return t;
    }

    [Fact]
    public void WidgetsFontsAndViewportFollowTheScreenSize()
    {
        // Doubling the screen height from 768 to 1536 makes each component resize its widget on
        // the next frame.
        Screen.height = 1536;
        UILabel label = Widget<UILabel>(100, 20);
        label.gameObject.AddComponent<RelativeHeightFont>();
        UIWidget tall = Widget<UIWidget>(100, 48);
        tall.gameObject.AddComponent<RelativeHeightWidget>();
        UIWidget wide = Widget<UIWidget>(128, 50);
        wide.gameObject.AddComponent<RelativeWidthWidget>();
        UISprite sprite = Widget<UISprite>(100, 100);
        sprite.gameObject.AddComponent<Resize>();

        Camera source = new GameObject("SourceCamera").AddComponent<Camera>();
        source.fieldOfView = 90;
        Camera cam = new GameObject("ViewportCamera").AddComponent<Camera>();
        UIViewport viewport = cam.gameObject.AddComponent<UIViewport>();
        viewport.sourceCamera = source;
        // The markers at ±0.5 frame the region that the viewport camera is fitted to, given the
        // 90-degree source camera and a fullSize of 2.
        viewport.topLeft = Marker(-0.5f, 0.5f);
        viewport.bottomRight = Marker(0.5f, -0.5f);
        viewport.fullSize = 2;
        Engine.Step();

        Assert.Equal(64, label.fontSize);
        Assert.Equal(new[] { 256, 122 }, new[] { tall.width, tall.height });
        Assert.Equal(new[] { 2048, 800 }, new[] { wide.width, wide.height });
        Assert.Equal(200, sprite.height);
        Rect r = cam.rect;
        Assert.Equal(new[] { 0.125f, 0.25f, 0.75f, 0.5f, 1f }, new[] { r.x, r.y, r.width, r.height, cam.orthographicSize });
    }

    [Fact]
    public void SlideInEasesThePanelToItsPlaceAndBack()
    {
        GameObject root = new GameObject("UI Root");
        root.AddComponent<UIRoot>();
        root.AddComponent<UIPanel>();
        SlideInHorizontal slide = Child<SlideInHorizontal>(root, "Panel");
        // The panel starts off screen at x -1000. RelativeCentreX 0.25 of the 1024-wide screen,
        // measured from the root's centre, places it at 256 - 512 = -256, and y 50 is kept.
        slide.transform.localPosition = new Vector3(-1000, 50, 0);
        slide.RelativeCentreX = 0.25f;
        slide.Method = UITweener.Method.EaseOut;
        slide.SlideIn();
        Engine.Step(15);
        // With ease-out, 15 of the 35 frames already cover most of the way.
        Assert.InRange(slide.transform.localPosition.x, -450f, -435f);
        Engine.Step(20);
        Assert.Equal(new Vector3(-256, 50, 0), slide.transform.localPosition);
        slide.SlideOut();
        Engine.Step(35);
        Assert.Equal(new Vector3(-1000, 50, 0), slide.transform.localPosition);
    }

    [Fact]
    public void TextWrapsCentredAndChildMaterialsFollowTheLabel()
    {
        UILabel text = Widget<UILabel>(100, 100);
        text.fontSize = 20;
        DelayedTextWrapper wrapper = text.gameObject.AddComponent<DelayedTextWrapper>();
        // TextToWrap is not public, so the test sets it by reflection.
        typeof(DelayedTextWrapper).GetProperty("TextToWrap", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(wrapper, "one\u00a0two three four");
        UILabel fading = Widget<UILabel>(100, 100);
        Renderer mesh = Child<MeshRenderer>(fading.gameObject, "Mesh");
        // setup runs before the colour changes, and the next step copies the label's colour, alpha
        // included, into the child's material.
        fading.gameObject.AddComponent<FadeChildren>().setup();
        fading.color = new Color(1, 0, 0, 0.5f);
        Engine.Step();
        // The no-break space keeps one and two on the same line and comes out as a plain space; a
        // newline opens and closes the wrapped text.
        Assert.Equal("\none two\nthree four\n", text.text);
        Assert.Equal(fading.color, mesh.material.color);
    }

    [Fact]
    public void CelebrationFadesOutAndEffectsDoTheirPart()
    {
        GameObject party = new GameObject("Celebration");
        party.SetActive(false);
        UISprite background = party.AddComponent<UISprite>();
        CelebrationParticles celebration = party.AddComponent<CelebrationParticles>();
        celebration.Particles = new GameObject("Particles");
        celebration.Particles.SetActive(false);
        party.SetActive(true);
        // Activating the celebration shows the particles and sets the background to half alpha; by
        // 75 frames it has faded to about 0.25, and by 95 frames both are off.
        Assert.True(background.alpha == 0.5f && celebration.Particles.activeSelf);
        Engine.Step(75);
        Assert.InRange(background.alpha, 0.2f, 0.3f);
        Engine.Step(20);
        Assert.False(party.activeSelf || celebration.Particles.activeSelf);

        ParticleSystem bubbles = new GameObject("Bubbles").AddComponent<ParticleSystem>();
        bubbles.SetParticles(new ParticleSystem.Particle[2], 2);
        // The adjuster sets the rotation axis of every existing particle to up on the next frame.
        bubbles.gameObject.AddComponent<ParticleAxisAdjuster>();
        SelfDestruct temporary = new GameObject("Temporary").AddComponent<SelfDestruct>();
        // destroy runs through an EventDelegate, as a button would call it; after a frame the
        // destroyed object compares equal to null.
        EventDelegate.Execute(new System.Collections.Generic.List<EventDelegate> { new EventDelegate(temporary.destroy) });
        Engine.Step();
        ParticleSystem.Particle[] read = new ParticleSystem.Particle[2];
        bubbles.GetParticles(read);
        Assert.All(read, p => Assert.Equal(Vector3.up, p.axisOfRotation));
        Assert.True(temporary == null);
    }
}
