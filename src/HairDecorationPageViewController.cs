/*
 * Drives the hair decoration scene: it sets up the background, hair sprites and Spine character,
 * reacts to tool hovers and icon choices, and swaps hair, fringe and highlight images loaded at
 * runtime from streaming assets. The chosen style index is shared with the popups and is part of
 * every highlight path, so changing style reloads the current highlight once one has been picked
 * from the icon bar. Accessories are spawned as draggable sprites under one container. Any
 * accessory that sits off the UI layer shrinks away and is destroyed, both after a drag ends and
 * after a style change.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using DG.Tweening;
using UnityEngine.UI;
using System.Collections;
using Spine;
using Spine.Unity;

public class HairDecorationPageViewController :PageViewController
{
	public SpriteRenderer bg;
	public Transform character;
	public ParticleSystem downHighlightReplaceParticle;
	public ParticleSystem upHighlightReplaceParticle;
	public ParticleSystem FringeReplaceParticle;

	public SkeletonAnimation skeletonAnimation;

	public SpriteRenderer hairBack;
	public SpriteRenderer hairFront;
	public SpriteRenderer untidyHairLeft;
	public SpriteRenderer untidyHairRight;

	public SpriteRenderer hairStyle;
	public SpriteRenderer fringe;
	public SpriteRenderer highlight;
	public Transform hairAccessoryContainer;
	public Transform hand;

	[HideInInspector]
	public int currentHairStyleIndex = 0;
	int currentHairHighlightIndex = 0;
	int currentHairBowIndex = 0;
	int currentHairTailIndex = 0;
	/// <summary>
	/// Counts hanami objects faded out and removed; the hanami tool finishes when this reaches 2.
	/// </summary>
	int m_hanamiCount;
	[HideInInspector]
	public bool isHairStyleShow = false;

	/// <summary>
	/// Set only by ChangeHighlight; when true, ChangeHairStyle reloads the highlight so it matches
	/// the new style.
	/// </summary>
	bool m_isHightlightShow = false;
	bool m_isAddedAccessory = false;

	public void Init()
	{
		bg.sprite = BasePageManager.loadedSprite["BackGround/lv3.png"];
		InitSkeletonAnimation ();
		hairBack.sprite = BasePageManager.loadedSprite ["HairDecoration/hair/hair_back.png"];
		hairFront.sprite = BasePageManager.loadedSprite ["HairDecoration/hair/hair_front.png"];
		untidyHairLeft.sprite = BasePageManager.loadedSprite ["HairDecoration/hair/untidyhair_left.png"];
		untidyHairRight.sprite = BasePageManager.loadedSprite ["HairDecoration/hair/untidyhair_right.png"];
	}
	/// <summary>
	/// Loops the "stand" animation on track 0 and hides slots h0 to h3 at start.
	/// </summary>
	void InitSkeletonAnimation(){
		skeletonAnimation.state.SetAnimation (0, "stand", true);
		string[] slots = { "h0", "h1", "h2", "h3" };
		ShowSlot (skeletonAnimation, slots, false);
	}

	public void OnHanamiToolHover(CollisionTriggerTool tool){
		// Each hover call fades the touched sprite by 0.01 alpha, so from an alpha of 1 it takes
		// roughly 99 calls before it drops below 0.02 and is removed.
		SpriteRenderer sr = tool.currentCollider.GetComponent<SpriteRenderer> ();
		Color color = sr.color;
		color.a -= 0.01f;
		sr.color = color;
		if (color.a < 0.02f) {
			m_hanamiCount++;
			AudioManager.Instance.PlaySoundEffect("UI/shiny");
			ParticleManager.ParticlePlay ("SelectParticle", transform, tool.currentCollider.bounds.center);
			tool.removeIndicator (tool.currentCollider.gameObject.name);
			GameObject.Destroy (sr.gameObject);
			// The equality test runs the finish steps once, on the second removal, then moves the
			// character to a smaller, shifted pose.
			if (m_hanamiCount == 2) {
				tool.FinishTool ();
				tool.startDragVoicePath = null;
				tool.drager.BackPosition ();
				character.DOScale (Vector3.one * 0.75f, 0.8f).SetDelay (0.2f);
				character.DOLocalMove (new Vector2 (-0.9f, -2), 0.8f).SetDelay (0.2f);
			}
		}
	}

	public void OnHoverComb(CollisionTriggerTool tool)
	{
		// Dragging is paused while the indicator is cleared, the style popup opens and the tool
		// snaps back, then turned on again.
		tool.SetDragEnable (false);
		tool.removeIndicator(tool.currentCollider.name);
		BasePopUp.Show<HairStylePopup>("HairStylePopup",tool.transform);
		tool.drager.BackPosition ();
		tool.SetDragEnable (true);
	}
	/// <summary>
	/// Marks a style as shown, loads its hair image, and in the load callback rebuilds the collider
	/// and clears stray accessories; the sound, hiding of the back hair and highlight reload run at
	/// once, before the image arrives.
	/// </summary>
	public void ChangeHairStyle(int hairStyleIndex){
		isHairStyleShow = true;
		StartCoroutine(LoadTexture ("HairDecoration/hair/hair" + hairStyleIndex + ".png", hairStyle.gameObject, () => {

			// DestroyImmediate removes the old collider at once, and the new PolygonCollider2D
			// takes its outline from the sprite just loaded.
			DestroyImmediate (hairStyle.transform.GetComponent<PolygonCollider2D> ());
			hairStyle.gameObject.AddComponent<PolygonCollider2D> ();

			SpriteDrag[] accessories = hairAccessoryContainer.GetComponentsInChildren<SpriteDrag> ();
			if (accessories != null) {
				foreach (SpriteDrag accessory in accessories) {
					// An accessory with no UI-layer collider under its position is shrunk away.
					Collider2D[] hit = Physics2D.OverlapPointAll (accessory.transform.position, (1 << LayerMask.NameToLayer ("UI")));
					if (hit == null || hit.Length == 0) {
						Transform temp = accessory.transform;
						// The SpriteDrag component goes first so the accessory can't be dragged
						// during the 0.3 s shrink; the object is destroyed when the tween ends.
						Destroy (accessory);
						temp.DOScale (Vector3.zero, 0.3f).SetEase (Ease.InBack).OnComplete (() => {
							Destroy (temp.gameObject);
						});
					}
				}
			}
		}));

		AudioManager.Instance.PlaySoundEffect("UI/shiny");
		hairBack.gameObject.SetActive (false);
		// For example, with style 2 and highlight 3 already shown, this loads
		// "hair2_highlight3.png" for the new style index.
		if (m_isHightlightShow) {
			ShowHighlight (currentHairHighlightIndex);
		}
	}
	/// <summary>
	/// Downloads an image from the streaming assets path and puts it on the target's SpriteRenderer
	/// as a new sprite, then runs the callback only after a load without errors.
	/// </summary>
	IEnumerator LoadTexture(string url,GameObject target,Action callBack=null)
	{
		SpriteRenderer sr = target.GetComponent<SpriteRenderer> ();
		if (sr == null) {
			yield return 0;
		}
		WWW www = new WWW(FileUtil.streamingAssetPath + url);
		yield return www;
		if (www.error == null || www.error.Length == 0) {  
			if (www.isDone) {
				// A sprite that isn't packed and has its own texture is destroyed along with that
				// texture to free it; otherwise only the reference is cleared.
				if (sr.sprite && !sr.sprite.packed && sr.sprite.texture) {
					DestroyImmediate(sr.sprite.texture,false);
					DestroyImmediate(sr.sprite,false);
				} else {
					sr.sprite = null;
				}
				var tempTexture = www.texture;
				// The pivot is the centre and 100 pixels make one unit, so a 512 by 256 image
				// spans 5.12 by 2.56 world units.
				sr.sprite = Sprite.Create(tempTexture,new Rect(0,0,tempTexture.width,tempTexture.height),Vector2.one*0.5f,100);
				if (callBack != null) {
					callBack ();
				}
			}
		} else {  
			Debug.Log(www.error);
		}
		www.Dispose ();
	}
	/// <summary>
	/// The fringe tool always applies the first fringe image; other fringes come from ChangeFringe.
	/// </summary>
	public void OnHoverFringe(CollisionTriggerTool tool){
		StartCoroutine (SpriteLoader.LoadTexture (SpriteLoader.ResourceType.StreamingAssets,"HairDecoration/liuhai/liu_hai1.png",fringe.gameObject));
		tool.drager.BackPosition ();
		AudioManager.Instance.PlaySoundEffect("UI/shiny");
		tool.removeIndicator (tool.currentCollider.name);
		FringeReplaceParticle.Play ();
	}
	public void ChangeFringe(int index){
		string path = "HairDecoration/liuhai/liu_hai" + index+ ".png";
		AudioManager.Instance.PlaySoundEffect("UI/shiny");
		StartCoroutine(SpriteLoader.LoadTexture (SpriteLoader.ResourceType.StreamingAssets,path,fringe.gameObject));
		FringeReplaceParticle.Play ();
	}
	public void OnHoverHighlight(CollisionTriggerTool tool){
		tool.SetDragEnable (false);
		tool.removeIndicator (tool.currentCollider.gameObject.name);
		// Style 3 works the brush at points 1 unit below the collider centre and the other styles
		// 1 unit above; each point gets a down-and-back bob before highlight 1 is shown and the
		// highlight icon bar opens.
		if (currentHairStyleIndex == 3) {
			tool.drager.dragTarget.transform.DOMove (new Vector3 (tool.currentCollider.bounds.center.x - 0.3f, tool.currentCollider.bounds.center.y - 1, tool.currentCollider.bounds.center.z), 0.3f).OnComplete (() => {
				tool.drager.dragTarget.transform.DOMoveY (tool.drager.dragTarget.transform.position.y - 1, 0.5f).SetLoops (2, LoopType.Yoyo).OnComplete (() => {
					tool.drager.dragTarget.transform.DOMove (new Vector3 (tool.currentCollider.bounds.center.x + 1, tool.currentCollider.bounds.center.y - 1, tool.currentCollider.bounds.center.z), 0.3f).OnComplete (() => {
						tool.drager.dragTarget.transform.DOMoveY (tool.drager.dragTarget.transform.position.y - 1, 0.5f).SetLoops (2, LoopType.Yoyo).OnComplete (() => {
							ShowHighlight (1);	
							tool.drager.BackPosition ();
							HairDecorationPageManager.Instance.uicontroller.ShowSecondBar (HairDecorationPageManager.Instance.uicontroller.highlightIconsBar);
						});
					});
				});
			});
		} else {
			tool.drager.dragTarget.transform.DOMove (new Vector3 (tool.currentCollider.bounds.center.x - 0.3f, tool.currentCollider.bounds.center.y + 1, tool.currentCollider.bounds.center.z), 0.3f).OnComplete (() => {
				tool.drager.dragTarget.transform.DOMoveY (tool.drager.dragTarget.transform.position.y - 1, 0.5f).SetLoops (2, LoopType.Yoyo).OnComplete (() => {
					tool.drager.dragTarget.transform.DOMove (new Vector3 (tool.currentCollider.bounds.center.x + 1, tool.currentCollider.bounds.center.y + 1, tool.currentCollider.bounds.center.z), 0.3f).OnComplete (() => {
						tool.drager.dragTarget.transform.DOMoveY (tool.drager.dragTarget.transform.position.y - 1, 0.5f).SetLoops (2, LoopType.Yoyo).OnComplete (() => {
							ShowHighlight (1);	
							tool.drager.BackPosition ();
							HairDecorationPageManager.Instance.uicontroller.ShowSecondBar (HairDecorationPageManager.Instance.uicontroller.highlightIconsBar);
						});
					});
				});
			});
		}
	}
	public void ChangeHighlight(GameObject go){
		if (!m_isHightlightShow) {
			m_isHightlightShow = true;
		}
		// The digits after the last underscore give the icon number, plus one: "Item_2" yields
		// highlight 3.
		string name = go.name.Substring (go.name.LastIndexOf ("_") + 1);
		int index = int.Parse (name)+ 1;
		if (index == currentHairHighlightIndex)
			return;
		ShowHighlight (index);
	}
	void ShowHighlight(int index){
		AudioManager.Instance.PlaySoundEffect("UI/shiny");
		// The path combines style and highlight, so the index is stored at once, before the image
		// has loaded; style 3 plays the lower particle and the others the upper one.
		string path = "HairDecoration/Highlight/hair" + currentHairStyleIndex + "_highlight" + index + ".png";
		StartCoroutine (SpriteLoader.LoadTexture (SpriteLoader.ResourceType.StreamingAssets,path,highlight.gameObject));
		currentHairHighlightIndex = index;
		if (currentHairStyleIndex == 3) {
			downHighlightReplaceParticle.Play ();
		} else {
			upHighlightReplaceParticle.Play ();
		}
	}

	public void OnHoverHairAccessory(CollisionTriggerTool tool)
	{
		// The tool always adds the first accessory icon found under its root, then ends its own
		// drag.
		AddAccessory (tool.transform.root.Find ("HairAccessoryIcons/Item_0").gameObject);
		tool.drager.OnEndDrag (null);
		tool.removeIndicator (tool.currentCollider.name);
	}
	public void AddAccessory(GameObject go)
	{
		// The hand hint plays only for the first accessory: it moves to its target twice, then
		// hides.
		if (!m_isAddedAccessory) {
			hand.gameObject.SetActive (true);
			hand.DOLocalMove (new Vector2 (2.5f, 6.5f), 0.8f).SetLoops (2).OnComplete (() => {
				hand.gameObject.SetActive (false);
			});
			m_isAddedAccessory = true;
		}
		// The container holds at most 20 children, counting accessories still shrinking away; past
		// that only the error sound plays.
		if (hairAccessoryContainer.childCount < 20) {
			Image icon = go.transform.Find ("Icon").GetComponent<Image> ();
			GameObject temp = new GameObject (icon.sprite.name);
			temp.transform.parent = hairAccessoryContainer;
			temp.transform.localPosition = new Vector3 (0, 0, 0);
			temp.transform.localScale = Vector3.one * 0.7f;

			SpriteRenderer tempSr = temp.AddComponent<SpriteRenderer> ();
			// The accessory's layer matches the drag raycast mask below, so only accessories are
			// picked up by their own drag.
			tempSr.transform.gameObject.layer = LayerMask.NameToLayer ("SpriteDragLayer");
			tempSr.sprite = icon.sprite;
			tempSr.sortingLayerName = "Default";
			tempSr.sortingOrder = 8;

			BoxCollider2D collider = temp.AddComponent<BoxCollider2D> ();
			collider.size = new Vector2 (0.5f, 0.5f);
			collider.isTrigger = true;

			SpriteDrag drager = temp.AddComponent<SpriteDrag> ();
			drager.dragRayCastMask = (1 << LayerMask.NameToLayer ("SpriteDragLayer"));
			drager.dragCheckUGUI = true;
			drager.dragOffsetZ = -1;
			drager.isDragOriginPoint = true;
			drager.dragOffset = new Vector2 (-0.15f, 0.15f);
			// On release the scale returns to 0.7, and an accessory that isn't over a UI-layer
			// collider shrinks over 0.5 s and is destroyed.
			drager.OnEndDragAction += (SpriteDrag obj) => {
				obj.transform.localScale = Vector3.one * 0.7f;
				Collider2D[] hit = Physics2D.OverlapPointAll (obj.transform.position, (1 << LayerMask.NameToLayer ("UI")));
				if (hit == null || hit.Length == 0) {
					Transform temp1 = obj.transform;
					Destroy (obj);
					temp1.DOScale (Vector3.zero, 0.5f).SetEase (Ease.InBack).OnComplete (() => {
						Destroy (temp1.gameObject);
					});
				}
			};
			drager.OnDragAction += (SpriteDrag obj) => {
				Collider2D[] hit = Physics2D.OverlapPointAll (obj.transform.position, (1 << LayerMask.NameToLayer ("UI")));
				if (hit == null || hit.Length == 0) {
					// Away from the hair, the scale wobbles around 0.9 by sin(frameCount) * 0.1 to
					// show it will be dropped.
					float scale = Mathf.Sin (Time.frameCount) * 0.1f;
					drager.transform.localScale = new Vector3 (0.9f + scale, 0.9f + scale, 1f);
				} else {
					// Over a UI-layer collider the accessory stays at a steady 0.9 scale while
					// dragged.
					obj.transform.localScale = Vector3.one * 0.9f;
				}
			};
		} else {
			AudioManager.Instance.PlaySoundEffect("UI/Error", 1f, 0.2f);
		}
	}
}
