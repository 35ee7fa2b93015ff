/*
 * Drives the level map. Awake hides every road node, lights up the unlocked ones and parks the
 * sign above the current level. Init then picks the background and takes a freshly unlocked level
 * from shared data, which ShowAnim reveals after popping in the nodes and sign. Clicking a node
 * walks the sign along the road one node at a time through the Move coroutine, then LoadNextLv
 * saves the level and opens its scene. Levels are 1-based, so level n is roadLvs child n-1.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using System.Collections.Generic;

public class MapPageViewController : MonoBehaviour 
{

	/// <summary>
	/// Set by Init when shared data carried a new unlock, so that ShowAnim restores that node after
	/// the pop-in.
	/// </summary>
	private bool m_haveUnlockMap;
	private int m_currentUnlockMap;
	private int m_currentLv;
	private int m_nextLv;
	/// <summary>
	/// Nodes the sign still has to visit, consumed from the front by Move.
	/// </summary>
	private List<Transform> m_pathNodes=new List<Transform>();
	public SpriteRenderer bg;
	public Transform container;
	public Transform roadLvs;
	public Transform sign;
	public Transform guard;
	public Transform guardCollapse;
	public ParticleSystem togetherParticle;

	void Awake()
	{
		for (int i = 0; i < roadLvs.childCount; i++) 
		{
			Transform t = roadLvs.GetChild(i);
			t.localScale=Vector3.zero;
		}
		int unlockMapLv = UnlockManager.instance.GetUnlockMapLevel ();
		// Assumes the unlocked count is no larger than the node count; GetChild throws otherwise.
		for (int i = 0; i < unlockMapLv; i++) 
		{
			Transform t = roadLvs.GetChild(i);
			t.GetComponent<Collider2D>().enabled=true;
			t.GetComponent<SpriteRenderer>().color=Color.white;
		}
		m_currentLv = UnlockManager.currentLv;
		sign.localScale = Vector3.zero;
		Vector3 tmp=roadLvs.GetChild(m_currentLv-1).position;
		// The sign hovers 0.8 units above its node, the same offset Move uses.
		sign.position =new Vector2(tmp.x,tmp.y+0.8f);
	}

	public void Init()
	{
		if (UnlockManager.instance.GetAllLevelFinished() == 0)
		{
			guard.gameObject.SetActive(true);
			bg.sprite = BasePageManager.loadedSprite["BackGround/map_1.png"];
		}
		else
		{
			bg.sprite = BasePageManager.loadedSprite["BackGround/map_2.png"];
			guardCollapse.gameObject.SetActive(true);
		}
		if (BasePageManager.sharedData.ContainsKey("UnlockedMap"))
		{
			m_currentUnlockMap = (int)BasePageManager.sharedData["UnlockedMap"];
			// Removed here so the unlock effect plays only once per handoff.
			BasePageManager.sharedData.Remove("UnlockedMap");
            m_haveUnlockMap = true;
            Transform t = roadLvs.GetChild(m_currentUnlockMap-1);
            t.GetComponent<SpriteRenderer>().color = new Color(150f / 255f, 195f / 255f, 227f / 255f);
            // The node stays greyed and unclickable until ShowAnim restores it.
            t.GetComponent<Collider2D>().enabled = false;
		}
	}

	public IEnumerator ShowAnim()
	{
		for (int i = 0; i < roadLvs.childCount; i++) 
		{
			Transform t = roadLvs.GetChild(i);
			t.DOScale(1, 0.5f).SetEase(Ease.OutBack);
			AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
			// Each node starts 0.15s after the previous one, so the 0.5s scale-ups overlap.
			yield return new WaitForSeconds (0.15f);
		}

		if (m_haveUnlockMap)
		{
			Transform t = roadLvs.GetChild(m_currentUnlockMap-1);
			t.GetComponent<SpriteRenderer>().color = Color.white;
			t.GetComponent<Collider2D>().enabled = true;
			AudioManager.Instance.PlaySoundEffect("UI/shiny");
		}
		AudioManager.Instance.PlaySoundEffect("UI/show");
		sign.DOScale(1, 0.4f).SetEase(Ease.OutBack);
	}

	public void OnClick(SpriteLayerInputManager.TouchEvent evt)
	{
		BlockLayer.Show("BlockLayer2");
		// The level number is the object name from its third character on; int.Parse throws if
		// that part is not a number.
		m_nextLv = int.Parse(evt.pointerOnObject.name.Substring(2));
		togetherParticle.transform.position = evt.pointerOnObject.transform.position;
		togetherParticle.Play();
		AudioManager.Instance.PlaySoundEffect("UI/button_common");
		Vector3 baseScale=new Vector3(1f,1f,1f);
		float diva=0.13f;
		float dur=0.1f;
		Sequence mySequence = DOTween.Sequence();
		// Squash and stretch: 1.13 by 0.87, then 0.87 by 1.13, then back to 1 in about 0.03s.
		mySequence.Append(evt.pointerOnObject.transform.DOScale(new Vector3(baseScale.x + diva, baseScale.y - diva, 1), dur));
		mySequence.Append(evt.pointerOnObject.transform.DOScale(new Vector3(baseScale.x - diva, baseScale.y + diva, 1), dur));
		mySequence.Append(evt.pointerOnObject.transform.DOScale(new Vector3(baseScale.x, baseScale.y,1), dur/3));
		mySequence.Play();
		if (m_nextLv == m_currentLv)
		{
			roadLvs.GetChild (m_nextLv - 1).GetComponent<SpriteRenderer> ().color = Color.white;
			LoadNextLv ();
		}
		else 
		{
			int minLv = Mathf.Min (m_currentLv, m_nextLv);
			int maxLv = Mathf.Max (m_currentLv, m_nextLv);
			m_pathNodes.Clear ();
			// For example, going from 2 to 5 takes indices 1 to 4, which are nodes 2 to 5. Going
			// from 5 to 2 the list is reversed, so the sign walks 5, 4, 3, 2. The first node is
			// always the sign's own spot.
			for (int i = minLv - 1; i < maxLv; i++) 
			{
				Transform node = roadLvs.GetChild (i);
				m_pathNodes.Add (node);
			}
			if (m_nextLv < m_currentLv)m_pathNodes.Reverse ();
			roadLvs.GetChild (m_currentLv - 1).GetComponent<SpriteRenderer> ().color = Color.white;
			StartCoroutine (Move ());
		}
	}

	private IEnumerator Move()
	{
		if (m_pathNodes.Count > 0)
		{
			Transform node = m_pathNodes [0];
			m_pathNodes.RemoveAt (0);
			// Stops any earlier tween on the sign, such as the ShowAnim scale-up, before it moves.
			sign.DOKill ();
			yield return sign.DOMove (new Vector2 (node.position.x, node.position.y + 0.8f), 0.5f).SetEase(Ease.Linear).WaitForCompletion();
			// Each hop starts a fresh coroutine after its 0.5s move completes, until the list is
			// empty.
			StartCoroutine (Move ());
		}
		else 
		{
			m_currentLv = m_nextLv;
			roadLvs.GetChild (m_nextLv - 1).GetComponent<SpriteRenderer> ().color = Color.white;
			LoadNextLv ();
		}
	}

	private void LoadNextLv()
	{
		string sceneName = MyScenesConfigs.LevelScenes [0];
		// Levels 2 to 7 map to LevelScenes[n-1]; any other value falls back to index 0.
		if (m_nextLv == 2)sceneName = MyScenesConfigs.LevelScenes[1];
		else if(m_nextLv == 3)sceneName = MyScenesConfigs.LevelScenes[2];
		else if (m_nextLv == 4)sceneName = MyScenesConfigs.LevelScenes[3];
		else if (m_nextLv == 5)sceneName = MyScenesConfigs.LevelScenes[4];
		else if (m_nextLv == 6)sceneName= MyScenesConfigs.LevelScenes[5];
		else if (m_nextLv == 7)sceneName = MyScenesConfigs.LevelScenes[6];
		UnlockManager.currentLv = m_nextLv;
		// Saved before the scene loads, so the map opens on this level next time.
		UnlockManager.instance.SaveCurrentlv ();
		container.DOScale (1.3f, 3f);
		Loading.Create(sceneName, 1.5f);
	}
}
