/*
 * Builds NGUI icon widgets by cloning template GameObjects stored under the object tagged
 * "UIRoot", then restyling their sprites and labels. IconPanel.Init must run before GetAtlas,
 * GetCup or GetIcon, because it creates the atlas list and the template map those methods read.
 * GetCup and GetIcon clone a template, fill it from Config records and lay out its children. The
 * Init*Label methods only restyle existing labels from fixed colour tables. AvaIconPanel does the
 * same for avatars from its own template map, and its GetAvatarIconUrl hands a downloaded texture
 * to a sprite registered under the download URL.
 */
using System.Collections.Generic;
using UnityEngine;

 public static class IconPanel
 {
    /// <summary>
    /// InitVipLabel reads index color-1 for VIP colours 1 to 3, and reads index 2 as a flat tint
    /// for VIP colour 0 or below.
    /// </summary>
    private static UnityEngine.Color[] vip_color = new [] 
    { 
        new UnityEngine.Color (0.9450980f, 0.1176471f, 0.9450980f),
        new UnityEngine.Color (1f, 0.8078431f, 0.003921569f), 
        new UnityEngine.Color (0.7607843f, 0.8980392f, 0.9294118f)
    }; 
    /// <summary>
    /// Filled by Init in child order and searched in that order by GetAtlas, so when two atlases
    /// hold the same sprite name, the earlier child's atlas wins.
    /// </summary>
    public static List<UIAtlas> atlasList = null;
    //静态资源
    private static Dictionary<string, GameObject> icon_list_ = null;
  
 
    /// <summary>
    /// Each call replaces both collections. Every child of "IconPanel/altas_root" must carry a
    /// UISprite. Every direct child of "IconPanel", including altas_root itself, becomes a template
    /// keyed by its name, and a duplicate child name makes Add throw.
    /// </summary>
    public static void Init()
    {
        icon_list_ = new Dictionary<string, GameObject>();
        atlasList = new List<UIAtlas>();
        var ui_root = GameObject.FindWithTag("UIRoot");

        Transform altas_root = ui_root.transform.Find("IconPanel/altas_root");
        Transform icon_root = ui_root.transform.Find("IconPanel");

        for (int k = 0; k < altas_root.transform.childCount; k++)
        {
            var atlas = altas_root.transform.GetChild(k).GetComponent<UISprite>().atlas;
            atlasList.Add(atlas);
        }

        for (int i = 0; i < icon_root.transform.childCount; i++)
        {
            icon_list_.Add(icon_root.transform.GetChild(i).name, icon_root.transform.GetChild(i).gameObject);
        }
    }


    /// <summary>
    /// Linear search that returns null when no loaded atlas has the sprite. It throws if Init has
    /// not run yet, because atlasList is still null.
    /// </summary>
    public static UIAtlas GetAtlas(string icon)
    {
        for (int i = 0; i < atlasList.Count; i++)
        {
            if (atlasList[i].GetSprite(icon) != null)
            {
                return atlasList[i];
            }
        }
        return null;
    }

    /// <summary>
    /// 奖杯
    /// </summary>
    public static GameObject GetCup(int id, bool is_show = false, bool is_big = false)
    {
        // cup_r2 is the squared radius of the arc the stars sit on, off_y lifts that arc, and
        // offset is the horizontal step between stars. The small cup uses 6125 (radius about
        // 78.3); the big cup uses 125² = 15625.
        float cup_r2 = 6125;
        int off_y = 40;
        int offset = 40;
        GameObject cup_icon = null;
        if (is_big)
        {
            off_y = 80;
            offset = 60;
            cup_r2 = Mathf.Pow(125, 2);
			// The indexer throws KeyNotFoundException if Init found no template with this name.
			cup_icon = LuaHelper.Instantiate(icon_list_["cup_big_res"]);

        }
        else
        {
            cup_icon = LuaHelper.Instantiate(icon_list_["cup_res"]);
        }
        var t_cup_ = Config.get_t_cup(id);
        Transform star_res = cup_icon.transform.Find("star_res");
        UISprite cup_sp = cup_icon.transform.GetComponent<UISprite>();
        UILabel cup_name_ = cup_icon.transform.Find("name").GetComponent<UILabel>();
        cup_sp.atlas = GetAtlas(t_cup_.icon);
        cup_sp.spriteName = t_cup_.icon;
        cup_name_.text = t_cup_.name;
        // Only the sprite name changes here, so the bg sprite name must exist in the template's
        // own atlas.
        cup_icon.transform.Find("bg").GetComponent<UISprite>().spriteName = t_cup_.dai_icon;
        //奖杯颜色
        InitCupLabel(t_cup_.dai_icon, cup_name_);

        // When the record fetched for id+1 does not report id+1, the cup shows one star plus a
        // numeric level. Otherwise it shows a row of max_star stars.
        if (Config.get_t_cup(id + 1).id != id + 1)
        {
            GameObject star_icon = LuaHelper.Instantiate(star_res.gameObject);
            // Assigning transform.parent keeps the world scale, so localScale is reset to make the
            // clone match the template inside the cup.
            star_icon.transform.parent = cup_icon.transform;
            star_icon.transform.localScale = Vector3.one;
            // At x = 0 the arc height is the full radius: about 78.3+40 = 118.3 for the small cup,
            // and 125+80 = 205 for the big one.
            star_icon.transform.localPosition = new Vector3(0, (Mathf.Sqrt(cup_r2 - Mathf.Pow(0, 2))) + off_y, 0);
            star_icon.SetActive(true);
            UILabel lv_label = null;
            if (is_big)
            {
                lv_label = cup_icon.transform.Find("lv/lv_view/Label").GetComponent<UILabel>();
            }
            else
            {
                lv_label = cup_icon.transform.Find("lv/Label").GetComponent<UILabel>();
            }
            // The level is id - t_cup_.id + t_cup_.star. For example, if get_t_cup(12) returned id
            // 10 with star 3, the label would read 5.
            lv_label.text = (id - t_cup_.id + t_cup_.star).ToString();
            InitCupLabel(t_cup_.dai_icon, lv_label);
            cup_icon.transform.Find("lv").gameObject.SetActive(true);
        }
        else
        {
            float local_angle = 0;
            // Five or more stars use a step of 7/8 of offset, so the small cup's 40 becomes 35.
            if (t_cup_.max_star < 5)
            {
                local_angle = offset;
            }
            else
            {
                local_angle = offset - offset / 8f;
            }
            // Centres the row on x = 0. With 3 small stars, start = -40, giving x = -40, 0 and 40.
            float start_angle = -(t_cup_.max_star - 1) / 2f * local_angle;
            for (int i = 1; i <= t_cup_.max_star; i++)
            {
                GameObject star_icon = LuaHelper.Instantiate(star_res.gameObject);
                star_icon.transform.parent = cup_icon.transform;
                star_icon.transform.localScale = Vector3.one;
                star_icon.gameObject.name = i.ToString();
                float angle = start_angle + (i - 1) * local_angle;
                // For rows of five or more, even-numbered stars are moved to (i-3)*offset. With 5
                // small stars the x values become -70, -40, 0, 40 and 70.
                if (t_cup_.max_star >= 5 && i % 2 == 0)
                {
                    angle = (i - 3) * offset;
                }
                // The value named angle is really the x offset, and each star tilts by half of it
                // in degrees. A star at x = -70 tilts 35°, and its y is sqrt(6125-4900)+40 = 75.
                star_icon.transform.localEulerAngles = new Vector3(0, 0, -angle / 2);
                // y stays real only while |x| is at most the radius, about 78 for the small cup
                // and 125 for the big one.
                float y = (Mathf.Sqrt(cup_r2 - Mathf.Pow(angle, 2))) + off_y;
                star_icon.transform.localPosition = new Vector3(angle, y, 0);
                // Stars past the earned count get the empty sprite. For example, star 2 of 3 dims
                // only star 3. With is_show set, every star keeps the template's sprite.
                if (t_cup_.star < i && !is_show)
                {
                    star_icon.transform.GetComponent<UISprite>().spriteName = "star_bg01";
                }
                star_icon.SetActive(true);
            }
        }
        return cup_icon;
    }

    /// <summary>
    /// Maps the cup's bg sprite name to the bottom gradient and outline colours, and keeps a white
    /// top. An unlisted name still turns the gradient on but leaves gradientBottom and effectColor
    /// unchanged. The jb055, jb077 and jb066 pairs equal quality colours 1, 2 and 3.
    /// </summary>
    public static void InitCupLabel(string icon_name, UILabel cup_label)
    {
        if (cup_label == null)
        {
            return;
        }
        cup_label.applyGradient = true;
        cup_label.gradientTop = new UnityEngine.Color(1, 1f, 1f);
        if (icon_name == "jb011")
        {
            cup_label.gradientBottom = new UnityEngine.Color(0, 0, 0);
            cup_label.effectColor = new UnityEngine.Color(0f, 0f, 0f);
        }
        else if (icon_name == "jb022")
        {
            cup_label.gradientBottom = new UnityEngine.Color(0.7607843f, 0.8f, 0.8235294f);
            cup_label.effectColor = new UnityEngine.Color(0.3686275f, 0.4117647f, 0.4470588f);
        }
        else if (icon_name == "jb033")
        {
            cup_label.gradientBottom = new UnityEngine.Color(0.9647059f, 0.7490196f, 0.2862745f);
            cup_label.effectColor = new UnityEngine.Color(0.5176471f, 0.4078431f, 0.03921569f);
        }
        else if (icon_name == "jb044")
        {
            cup_label.gradientBottom = new UnityEngine.Color(0.2862745f, 0.9647059f, 0.8392157f);
            cup_label.effectColor = new UnityEngine.Color(0.03921569f, 0.5176471f, 0.4705882f);
        }
        else if (icon_name == "jb055")
        {
            cup_label.gradientBottom = new UnityEngine.Color(0.2901961f, 0.8f, 0.9647059f);
            cup_label.effectColor = new UnityEngine.Color(0.03921569f, 0.3568628f, 0.5176471f);
        }
        else if (icon_name == "jb066")
        {
            cup_label.gradientBottom = new UnityEngine.Color(1f, 0.7529412f, 0.3215686f);
            cup_label.effectColor = new UnityEngine.Color(0.6392157f, 0.4392157f, 0.01176471f);
        }
        else if (icon_name == "jb077")
        {
            cup_label.gradientBottom = new UnityEngine.Color(0.7215686f, 0.3921569f, 1f);
            cup_label.effectColor = new UnityEngine.Color(0.3843137f, 0.05098039f, 0.8f);
        }
        else if (icon_name == "jb088")
        {
            cup_label.gradientBottom = new UnityEngine.Color(1f, 0.5372549f, 0.4117647f);
            cup_label.effectColor = new UnityEngine.Color(0.8f, 0.05098039f, 0.1254902f);
        }
    }

    /// <summary>
    /// Init the quality label.设置英雄名字颜色
    /// </summary>
    /// <param name="name_label">Name label.</param>
    /// <param name="color">Color.颜色（1蓝2紫3金）</param>
    public static void InitQualityLabel(UILabel name_label,int color)
    {
        // Only keys 1 to 3 exist in quality_color and effect_color, so any other color throws
        // KeyNotFoundException.
        if (name_label == null)
        {
            return;
        }

        name_label.applyGradient = true;
        name_label.gradientTop = new UnityEngine.Color(1f, 1f, 1f);
        name_label.gradientBottom = quality_color[color];
        name_label.effectStyle = UILabel.Effect.Outline8;
        name_label.effectColor = effect_color[color];
        // Resets the widget colour to white, so only the gradient and outline carry the quality
        // colour.
        name_label.gameObject.GetComponent<UIWidget>().color = new UnityEngine.Color(1f, 1f, 1f);
    }

    public static  void InitVipLabel(UILabel label, int color)
    {
        if (label == null)
        {
            return;
        }

        // Clears any outline or shadow from earlier styling in both branches.
        label.effectStyle = UILabel.Effect.None;

        if(color > 0)
        {
            label.applyGradient = true;
            label.gradientTop = new UnityEngine.Color(1f, 1f, 1f);
            // A color above 3 runs past the three-entry array and throws.
            label.gradientBottom = vip_color[color -1];
            label.gameObject.GetComponent<UIWidget>().color = new UnityEngine.Color(1f, 1f, 1f);
        }else
        {
            label.applyGradient = false;
            label.gameObject.GetComponent<UIWidget>().color = vip_color[2];//vip低级的时候
        }
       
    }

    /// <summary>
    /// Static initialisers run before any static member is used, so declaring these tables after
    /// the methods that read them is harmless.
    /// </summary>
    private static Dictionary<int, UnityEngine.Color> quality_color = new Dictionary<int, UnityEngine.Color>() {
    { 1, new UnityEngine.Color (0.2901961f, 0.8f, 0.9647059f) },
    { 2, new UnityEngine.Color (0.7215686f, 0.3921569f, 1f) },
    { 3, new UnityEngine.Color (1f, 0.7529412f, 0.3215686f) },
    };
    private static Dictionary<int, UnityEngine.Color> effect_color = new Dictionary<int, UnityEngine.Color>() {
    { 1, new UnityEngine.Color (0.03921569f, 0.3568628f, 0.5176471f) },
    { 2, new UnityEngine.Color (0.3843137f, 0.05098039f, 0.8f) },
    { 3, new UnityEngine.Color (0.6392157f, 0.4392157f, 0.01176471f) },
    };

    //frame 品质框
    public static GameObject GetIcon(string icon_name, string icon_sprite,int frame, int? num = null)
    {
        // Returns null for an unknown template name. This call throws if Init has not run, because
        // icon_list_ is still null.
        if (icon_list_.ContainsKey(icon_name))
        {
            var icon_ = LuaHelper.Instantiate(icon_list_[icon_name]);
            UISprite icon_sp = icon_.transform.Find("icon").GetComponent<UISprite>();
            icon_sp.atlas = GetAtlas(icon_sprite);
            icon_sp.spriteName = icon_sprite;
            // A null num leaves the template's "num" child as it is. A count of 1 or less hides
            // it, and only counts above 1 are shown.
            if (num.HasValue)
            {
                UILabel shuliang = icon_.transform.Find("num").GetComponent<UILabel>();
                if (num > 1)
                {
                    shuliang.gameObject.SetActive(true);
                    shuliang.text = num.ToString();
                }
                else
                {
                    shuliang.gameObject.SetActive(false);
                }
            }

            // Frame 0 keeps the template frame. Values 1 to 3 use frame_color_, and values above
            // 10 use frame_color_two_ keyed by the last digit, so 12 gives "djframe-purple_sp".
            // Unmapped values such as 10 or 20 leave the sprite unchanged.
            if (frame != 0)
            {
                UISprite frame_sp = icon_.transform.Find("frame").GetComponent<UISprite>();
                string frame_name;
                if ((frame > 10 ? frame_color_two_ : frame_color_).TryGetValue(frame > 10 ? frame % 10 : frame, out frame_name))
                {
                    frame_sp.spriteName = frame_name;
                }

            }
            return icon_;
        }
        else
        {
            return null;
        }
    }
    static Dictionary<int, string> frame_color_ = new Dictionary<int, string>() { { 1, "djframe-blue" }, { 2, "djframe-purple" }, { 3, "djframe-y" } };
    static Dictionary<int, string> frame_color_two_ = new Dictionary<int, string>() { { 1, "djframe-blue_sp" }, { 2, "djframe-purple_sp" }, { 3, "djframe-y_sp" } };

}
public static class AvaIconPanel
{
    /// <summary>
    /// ModifyAvatar looks up sex+1, so sex 0 selects "boy_icon", sex 1 selects "girl_icon", and
    /// other values throw.
    /// </summary>
    private static Dictionary<int, string> sex_icon_ = new Dictionary<int, string>() { { 1, "boy_icon" }, { 2, "girl_icon" } };

    //头像静态资源
    static Dictionary<string, GameObject> avatar_list_ = new Dictionary<string, GameObject>();
    /// <summary>
    /// Sprites waiting for a download, keyed by URL. Each entry is consumed once by
    /// GetAvatarIconUrl.
    /// </summary>
    static Dictionary<string, UISprite> www_avatar_ = new Dictionary<string, UISprite>();
    /// <summary>
    /// Downloaded textures kept by URL. A repeated download overwrites the stored texture.
    /// </summary>
    static Dictionary<string, Texture2D> url_avatar_ = new Dictionary<string, Texture2D>();
    /// <summary>
    /// Init this instance.
    /// </summary>
    public static void Init()
    {
        // Clearing first lets Init run again without the Add calls throwing on template names
        // already present.
        avatar_list_.Clear();
        www_avatar_.Clear();
        url_avatar_.Clear();
        Transform icon_root = GameObject.FindWithTag("UIRoot").transform.Find("AvaIconPanel"); ;
        if (icon_root.childCount > 0)
        {
            for (int i = 0; i < icon_root.childCount; i++)
            {
                avatar_list_.Add(icon_root.GetChild(i).name, icon_root.GetChild(i).gameObject);
            }
        }
    }

    /// <summary>
    /// Restyles an avatar object that already exists instead of cloning one. A null avatar_t is
    /// ignored.
    /// </summary>
    public static void ModifyAvatar(Transform avatar_t, int avatar_, string avatar_url, int? frame = null, int? sex = null)
    {
        if (avatar_t != null)
        {
            UISprite avatar_sp = avatar_t.Find("avatar").GetComponent<UISprite>();
            // A null lookup result falls back to frame record 1. The frame is still applied only
            // when a frame argument was passed.
            var t_frame = Config.get_t_toukuang(frame??0) ?? Config.get_t_toukuang(1);

            // If no avatar record is found, the sprite keeps its previous image.
            var t_avatar = GetIcon(avatar_sp, avatar_, avatar_url);
            if (t_avatar != null)
            {
                avatar_sp.atlas = IconPanel.GetAtlas(t_avatar.icon);
                avatar_sp.spriteName = t_avatar.icon;
            }


            if (frame.HasValue && t_frame != null)
            {
                UISprite frame_sp = avatar_t.Find("frame").GetComponent<UISprite>();
                frame_sp.atlas = IconPanel.GetAtlas(t_frame.big_icon);
                frame_sp.spriteName = t_frame.big_icon;
                // Unlike GetAvatar, this method always resizes the frame to its sprite's native
                // size.
                frame_sp.MakePixelPerfect();
            }

            if (sex.HasValue)
            {
                UISprite sex_sp = avatar_t.Find("sex").GetComponent<UISprite>();
                sex_sp.spriteName = sex_icon_[sex.Value + 1];
            }
        }
    }

    /// <summary>
    /// Only the avatar id affects the result. The sprite and URL arguments are not read.
    /// </summary>
    public static BattleDB.t_avatar GetIcon(UISprite avatar_t, int avatar, string avatar_url)
    {
        return Config.get_t_avatar(avatar);
    }

    /// <summary>
    /// Ignores URLs with no pending sprite, so their textures are not cached. A matched entry gets
    /// its texture once and is then removed.
    /// </summary>
    public static void GetAvatarIconUrl(UnityEngine.WWW www)
    {
        if (www_avatar_.ContainsKey(www.url))
        {
            www_avatar_[www.url].mainTexture = www.texture;
            www_avatar_.Remove(www.url);
            if (url_avatar_.ContainsKey(www.url))
            {
                url_avatar_[www.url] = www.texture;
            }
            else
            {
                url_avatar_.Add(www.url, www.texture);
            }
        }
    }

    //头像方法
    //avatar 头像id
    //frame 头像框
    public static GameObject GetAvatar<T>(string avatar_name, int avatar_id, string avatar_url, int? frame = null, T t = null, UIEventListener.VoidDelegate click_fun = null) where T : BEventListener
    {
        if (avatar_list_.ContainsKey(avatar_name))
        {
            var avatar_ = LuaHelper.Instantiate(avatar_list_[avatar_name].gameObject);
            UISprite avatar_sp = avatar_.transform.Find("avatar").GetComponent<UISprite>();
            var t_frame = Config.get_t_toukuang(frame??0) ?? Config.get_t_toukuang(1);
            var t_avatar = GetIcon(avatar_sp, avatar_id, avatar_url);
            if (t_avatar != null)
            {
                avatar_sp.atlas = IconPanel.GetAtlas(t_avatar.icon);
                avatar_sp.spriteName = t_avatar.icon;
            }



            if (click_fun != null)
            {
                var icon = avatar_.transform.Find("avatar").gameObject;
                // The handler is registered on the "avatar" child through the caller's listener,
                // and it forwards the clicked object to click_fun.
                t.RegisterOnClick(icon, delegate (GameObject obj)
                {
                    click_fun(obj);
                });
            }

            if (frame.HasValue && t_frame != null)
            {
                UISprite frame_sp = avatar_.transform.Find("frame").GetComponent<UISprite>();
                frame_sp.atlas = IconPanel.GetAtlas(t_frame.big_icon);
                frame_sp.spriteName = t_frame.big_icon;
                // The "social_res" template keeps its template frame size. Every other template is
                // resized to the frame sprite's native size.
                if (avatar_name != "social_res")
                {
                    frame_sp.MakePixelPerfect();
                }
            }

            // Cloned avatars always hide the sex marker when the template has one. ModifyAvatar is
            // the method that sets it.
            var sex_t = avatar_.transform.Find("sex");
            if (sex_t != null)
            {
                sex_t.gameObject.SetActive(false);
            }
            return avatar_;
        }
        else
        {
            return null;
        }
    }

}
