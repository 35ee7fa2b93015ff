/*
 * Holds the character's makeup and clothing renderers and plays each tool's animation when it is
 * dropped on a target. Init takes the character dressed in the previous level from shared data and
 * swaps matching parts in. Popups write back through RefreshEyeStyle and RefreshMouthStyle. Start
 * must run before ChangeClothes, because it looks up the four slots that call hides.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class PrincessMakeUpPageViewController : MonoBehaviour
{
	[Space]
	public SpriteRenderer bg;
	public Transform character;
	public ParticleSystem eyelashReplaceParticle;
	public ParticleSystem blusherReplaceParticle;
	public ParticleSystem clothesReplaceParticle;

	[Header("睫毛")]
	public SpriteRenderer leftEyelash;
	public SpriteRenderer rightEyelash;

	[Header("腮红")]
	public SpriteRenderer leftBlusher;
	public SpriteRenderer rightBlusher;

	[Header("眼影")]
	public SpriteRenderer leftEyeShadowPropor;
	public SpriteRenderer rightEyeShadowPropor;
	public SpriteRenderer leftEyeShadowHighlight;
	public SpriteRenderer rightEyeShadowHighlight;
	public SpriteRenderer leftEyeShadowFigure;
	public SpriteRenderer rightEyeShadowFigure;

	[Header("口红")]
	public SpriteRenderer lipstickPropor;
	public SpriteRenderer lipstickHighlight;
	public SpriteRenderer lipstickFigure;

	[Header("衣服")]
	public SpriteRenderer cloth;
	GameObject m_skirt;
	GameObject m_clothes;
	GameObject m_loin;
	GameObject m_belt;

	SpriteRenderer m_hairStyleLayer;
	Transform hairAccessory;

	/// <summary>
	/// GameObject.Find returns only active objects, so these slots must be active when Start runs.
	/// </summary>
	void Start()
	{
		m_skirt = GameObject.Find("Character/princessLevel4/slots/skirt");
		m_clothes = GameObject.Find("Character/princessLevel4/slots/clothes");
		m_loin = GameObject.Find("Character/princessLevel4/slots/loin");
		m_belt = GameObject.Find("Character/princessLevel4/slots/belt");

	}

	public void Init()
	{

		bg.sprite = BasePageManager.loadedSprite["BackGround/lv3.png"];
		InitCharacter();
	}
	/// <summary>
	/// Runs only when the previous level left a character under "CharacterLevel3"; otherwise the
	/// default parts stay.
	/// </summary>
	private void InitCharacter()
	{
		if (BasePageManager.sharedData.ContainsKey("CharacterLevel3"))
		{

			// Maps the current direct children by name so a carried part can replace the one of
			// the same name.
			Dictionary<string, Transform> temp = new Dictionary<string, Transform>();
			for (int i = 0; i < character.childCount; i++)
			{
				Transform child = character.GetChild(i);
				temp[child.name] = child;
			}

			Transform holder = (BasePageManager.sharedData["CharacterLevel3"] as GameObject).transform;

			// The carried character was hidden when level 3 unloaded, so inactive objects are searched too.
			Transform[] children = holder.GetComponentsInChildren<Transform>(true);

			foreach (var t in children)
			{
				if (t != holder)
				{
					if (t.gameObject.activeSelf)
					{
						// Names are removed once matched, so a later descendant with the same name
						// is skipped and each part is replaced once.
						if (temp.ContainsKey(t.name))
						{

							Transform org = temp[t.name];
							Transform cloneT = Transform.Instantiate(t);
							// Resets the name because Instantiate appends "(Clone)", which would
							// break later lookups by name.
							cloneT.name = t.name;

							cloneT.parent = character;
							// The clone takes the replaced part's local position and scale, not
							// the carried one's.
							cloneT.localPosition = org.localPosition;
							cloneT.localScale = org.localScale;
							temp.Remove(t.name);

							// Destroyed at once so the old child is gone before the later Find
							// calls run.
							DestroyImmediate(org.gameObject);
						}
					}
				}
			}

			temp.Clear();

			//抓到hair图层，关闭所有的图层下这个层的显示
			m_hairStyleLayer = character.Find("HairStyleLayer").GetComponent<SpriteRenderer>();
			if (m_hairStyleLayer)
			{
				string[] listName = { "h0", "h1", "h2", "h3" };
				for (int i = 0; i < listName.Length; i++)
				{
					// Hides the four hair slots of this level's rig so only the carried hair layer
					// shows.
					var g = GameObject.Find("Character/princessLevel4/slots/" + listName[i]);
					g.SetActive(false);
				}
			}

			hairAccessory = character.Find("HairAccessory");
			// Carried accessories become draggable again with this scene's main camera.
			if (hairAccessory.childCount > 0)
			{
				for (int i = 0; i < hairAccessory.childCount; i++)
				{
					Transform t = hairAccessory.GetChild(i);
					var drager = t.GetComponent<SpriteDrag>();
					drager.rayCastCamera = Camera.main;
					AccessoryDrag(drager);
				}
			}
		}
	}
	void AccessoryDrag(SpriteDrag drager)
	{
		// Drags hit only colliders on the SpriteDragLayer layer.
		drager.dragRayCastMask = 1 << LayerMask.NameToLayer("SpriteDragLayer");
		drager.dragCheckUGUI = true;
		drager.dragOffsetZ = -1;
		drager.isDragOriginPoint = true;
		drager.dragOffset = new Vector2(-0.15f, 0.15f);

		drager.OnEndDragAction += obj =>
		{
			obj.transform.localScale = Vector3.one * 0.7f;
			// A drop counts as kept only if a 2D collider on the UI layer sits under the item.
			var actors = Physics2D.OverlapPointAll(obj.transform.position, 1 << LayerMask.NameToLayer("UI"));
			if (actors == null || actors.Length == 0)
			{
				Transform temp = obj.transform;
				Destroy(obj);
				// Off every UI collider, the item shrinks to zero over 0.5 s and its game object
				// is then destroyed.
				temp.DOScale(Vector3.zero, 0.5f).SetEase(Ease.InBack).OnComplete(() =>
				{
					Destroy(temp.gameObject);
				});
			}
		};
		drager.OnDragAction += obj =>
		{
			var actors = Physics2D.OverlapPointAll(obj.transform.position, 1 << LayerMask.NameToLayer("UI"));
			if (actors == null || actors.Length == 0)
			{
				// Off the UI layer, a sine of the frame count is added to the scale each drag
				// update, so the item wobbles.
				float value = Mathf.Sin(Time.frameCount) * 0.1f;
				drager.transform.localScale += new Vector3(value, value, 1);
			}
			else
			{
				obj.transform.localScale = Vector3.one * 0.9f;
			}
		};
	}
	public void OnClownToolHover(CollisionTriggerTool tool)
	{
		tool.removeIndicator(tool.currentCollider.gameObject.name);
		tool.drager.OnEndDrag(null);
		tool.currentCollider.transform.GetComponent<SpriteRenderer>().enabled = true;
		tool.FinishTool();
	}

	public void OnBlusherToolHover(CollisionTriggerTool tool)
	{
		// Drag stays off after this sequence, since nothing here turns it back on.
		tool.SetDragEnable(false);
		tool.removeIndicator(tool.currentCollider.gameObject.name);
		tool.drager.dragTarget.DOMove(new Vector3(tool.currentCollider.bounds.center.x - 0.3f,
			tool.currentCollider.bounds.center.y, tool.currentCollider.bounds.center.z), 0.5f).OnComplete(() =>
			{
				// Three yoyo loops move down, up, down, so the brush ends 0.25 lower before
				// returning.
				tool.drager.dragTarget.DOMoveY(tool.drager.dragTarget.position.y - 0.25f, 0.5f).SetLoops(3, LoopType.Yoyo).OnComplete(() =>
				{
					ChangeBlusher(1);
					tool.drager.BackPosition();
					PrincessMakeUpPageManager.Instance.uiController.ShowSecondBar(PrincessMakeUpPageManager.Instance.uiController.blusherIconsBar);
				});
			});
	}

	public void ChangeBlusher(int index)
	{
		AudioManager.Instance.PlaySoundEffect("UI/shiny");
		blusherReplaceParticle.Play();
		string path = "PrincessMakeUp/Blusher/sai_hong_" + index + ".png";
		// The same texture goes to both cheeks, loaded by two separate coroutines.
		StartCoroutine(SpriteLoader.LoadTexture(SpriteLoader.ResourceType.StreamingAssets, path, leftBlusher.gameObject));
		StartCoroutine(SpriteLoader.LoadTexture(SpriteLoader.ResourceType.StreamingAssets, path, rightBlusher.gameObject));
	}

	public void OnEyeShadowToolHover(CollisionTriggerTool tool)
	{
		tool.SetDragEnable(false);
		tool.removeIndicator(tool.currentCollider.name);
		tool.drager.dragTarget.DOMove(tool.currentCollider.bounds.center, 0.5f).OnComplete(() =>
		{
			tool.drager.dragTarget.DOMoveY(tool.drager.dragTarget.position.y - 0.2f, 0.5f).SetLoops(3, LoopType.Yoyo).OnComplete(() =>
			{
				// The popup opens only after the bob ends; drag is turned back on once the tool
				// returns.
				BasePopUp.Show<MakeUpEyePopup>("MakeUpEyePopup", tool.transform);
				tool.drager.BackPosition();
				tool.SetDragEnable(true);
			});
		});
	}

	/// <summary>
	/// Each sprite goes to both eyes, so left and right always match after a refresh.
	/// </summary>
	public void RefreshEyeStyle(MakeUpEyePopup popup)
	{
		leftEyelash.sprite = popup.eyelash.sprite;
		rightEyelash.sprite = popup.eyelash.sprite;

		leftEyeShadowPropor.sprite = popup.proporColor.sprite;
		rightEyeShadowPropor.sprite = popup.proporColor.sprite;

		leftEyeShadowFigure.sprite = popup.figure.sprite;
		rightEyeShadowFigure.sprite = popup.figure.sprite;

		leftEyeShadowHighlight.sprite = popup.highlight.sprite;
		rightEyeShadowHighlight.sprite = popup.highlight.sprite;

	}

	public void OnLipstickToolHover(CollisionTriggerTool tool)
	{
		tool.SetDragEnable(false);
		tool.removeIndicator(tool.currentCollider.name);

		var pos = tool.currentCollider.bounds.center;
		pos.y -= 0.3f;
		tool.drager.dragTarget.DOMove(pos, 0.5f).OnComplete(() =>
		{
			// Here the tool's own transform shakes sideways by 0.4, not the drag target.
			tool.transform.DOMoveX(tool.transform.position.x + 0.4f, 0.5f).SetLoops(3, LoopType.Yoyo).OnComplete(() =>
			{
				BasePopUp.Show<MakeUpMouthPopup>("MakeUpMouthPopup", tool.transform);
				tool.drager.BackPosition();
				tool.SetDragEnable(true);
			});
		});
	}

	public void RefreshMouthStyle(MakeUpMouthPopup popup)
	{
		lipstickFigure.sprite = popup.figure.sprite;
		lipstickHighlight.sprite = popup.highlight.sprite;
		lipstickPropor.sprite = popup.proporColor.sprite;
	}

	public void OnClothesToolHover(CollisionTriggerTool tool)
	{
		tool.removeIndicator(tool.currentCollider.gameObject.name);
		tool.drager.OnEndDrag(null);

		// Scale and move run together over 0.8 s; clothes change only when the move ends.
		PrincessMakeUpPageManager.Instance.pageViewController.character.DOScale(new Vector3(0.45f, 0.45f, 0.45f), 0.8f);
		PrincessMakeUpPageManager.Instance.pageViewController.character.DOLocalMove(new Vector2(0.3f, 2f), 0.8f).OnComplete(() =>
		{

			ChangeClothes(1);
			tool.FinishTool();
		});
	}

	public void ChangeClothes(int index)
	{
		clothesReplaceParticle.Play();
		string path = "PrincessMakeUp/Clothes/cloth_" + index + ".png";
		// The four slots are hidden in the load callback, after the cloth sprite is in place.
		StartCoroutine(SpriteLoader.LoadTexture(SpriteLoader.ResourceType.StreamingAssets, path, cloth.gameObject, () =>
		{
			m_skirt.SetActive(false);
			m_clothes.SetActive(false);
			m_loin.SetActive(false);
			m_belt.SetActive(false);
		}));
		AudioManager.Instance.PlaySoundEffect("UI/shiny");
	}
}
