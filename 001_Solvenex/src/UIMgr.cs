/*
 * Acts as the scene's UI root and a global access point to its panels. Awake destroys any earlier
 * instance's GameObject and makes this one the static Instance. It then looks up children at fixed
 * hierarchy paths and caches their components in public fields, leaving a field null when its path
 * is absent. Init then sizes the root and several full-screen panels to match the screen's aspect
 * at the 1920x1080 reference, and sets the UI camera's zoom. A static icon-sizing helper, a
 * loading-icon toggle and an application-focus flag round it out.
 */
using Solvenex;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace Solvenex
{
	/// <summary>
	/// Takes part as an Observer through onNotify.
	/// </summary>
	public class UIMgr : MonoBehaviour, Observer {
		//外部引用
		[NonSerialized]
		public Camera uiCamera ;					//这个场景里的UI摄像机
		/// <summary>
		/// Like the other public references here, it is NonSerialized, so it is not saved with the
		/// scene; Awake fills it at runtime and leaves it null when its child path is missing.
		/// </summary>
		[NonSerialized]
		public GameUI gameUI ;						//游戏UI
		[NonSerialized]
		public TipBoxMgr tipBoxMgr;				//TipBox管理
		[NonSerialized]
		public BloodEdg bloodEdg ;					//伤害D到玩家时候，在屏幕边缘显示红色的警告
		[NonSerialized]
		public BossUICtrl bossUICtrl ;				//出现BOSS时候的血条ui
		[NonSerialized]		
		public ReviveUIMgr reviveUIMgr ;				//复活显示
		[NonSerialized]
		public Transform dialog_layer;				//对话层

		[NonSerialized]
		public MoneyValueMgr moneyValueMgr ;
		[NonSerialized]
		public StageName stageName ;					//屏幕出现提示桥面信息的UI

		[NonSerialized]
		public PotionTipsMgr potionTipMgr ;			//用药提示管理器

		[NonSerialized]
		public Transform gameUICanvas ;
		[NonSerialized]
		public Transform otherUICanvas ;
		[NonSerialized]
		public Transform menuUICanvas ;
		[NonSerialized]
		public PauseMenu pauseMenu ;
		[NonSerialized]
		public GameOverAnim gameOverAnim ;
		[NonSerialized]
		public GameOverMenu gameOverMenu ;
		[NonSerialized]
		public SettingUI settingUI ;
		[NonSerialized]
		public StatisticsUI statisticsUI ;

		 
		[NonSerialized]
		public SceneChange sceneChange ;     //淡入淡出，切换场景时会显示出的动画效果
		[NonSerialized]
		public Transform forwardCanvas ;
		[NonSerialized]
		public GameObject loadingIcon ;      //读加载时的UI

		[NonSerialized]
		public RecordUI recordUI ;
		[NonSerialized]
		public GeniusUI geniusUI ;
		[NonSerialized]
		public LocalCoopUI localCoopUI ;
		[NonSerialized]
		public OnlineCoopUI onlineCoopUI ;
		[NonSerialized]
		public StartGameUI starGameUI ;
		[NonSerialized]
		public MainMenu mainMenu ;
		[NonSerialized]
		public ManualUI manualUI ;




		[NonSerialized]
		public LanCoopUI lanCoopUI ;


		[NonSerialized]
		public UIGameLobby gameLobbyUI ;
		[NonSerialized]
		public UIGameRoom gameRoomUI ;

		[NonSerialized]
		public UI_LocalPVPMenu localPvPMenu ;
        [NonSerialized]
        public UI_PVPStatistic localPvPStatisticUI;


        [NonSerialized]
		public OffLineUI offLineUI ;

		/// <summary>
		/// Set in Awake, so the most recently awakened UIMgr is the one Instance returns.
		/// </summary>
		static UIMgr m_instance;

		public static UIMgr Instance {
			get { return m_instance; }
		}
		/// <summary>
		/// Starts true and then tracks the last value passed to OnApplicationFocus.
		/// </summary>
		[NonSerialized]
		public bool isFocuse = true;
		/// <summary>
		/// Reference resolution that Init fits to the real screen; only one of the two sides is
		/// kept exactly, depending on aspect.
		/// </summary>
		private int ManualWidth = 1920;
		private int ManualHeight = 1080;
		[NonSerialized]
		public EventSystem eventSystem;
		/// <summary>
		/// While false, SetLoadingIcon hides the icon whatever it is asked.
		/// </summary>
		private bool _isShowLoading = true;
		void Awake()
		{
			// DestroyImmediate removes the old root and all its child panels at once, instead of
			// at the end of the frame, before this instance takes its place.
			if (m_instance != null) {
				DestroyImmediate (m_instance.gameObject);
			}
			m_instance = this;

			gameObject.transform.name = "UI_Root";

			//EventSystem
			eventSystem = transform.Find("EventSystem").GetComponent<EventSystem>();
			// An existing current EventSystem is kept; this root's own one is only installed when
			// none is set.
			if(EventSystem.current == null)
				EventSystem.current = eventSystem;
			
			//UI摄像机
			if (null != transform.Find("UI_Camera")) {
				uiCamera = transform.Find ("UI_Camera").GetComponent<Camera> ();
			}

			//游戏UI
			if (null != transform.Find ("GameUI_Canvas")) {
				gameUICanvas = transform.Find ("GameUI_Canvas");
			}
			// Find paths are relative to this root and slash-separated, so the lookup order of the
			// blocks does not matter; each one resolves independently.
			if(null != transform.Find("GameUI_Canvas/GameUI")){
				gameUI = transform.Find("GameUI_Canvas/GameUI").GetComponent<GameUI>();
			}
			//屏幕边缘的红色警告
			if(null != transform.Find("GameUI_Canvas/BloodEdg")){
				bloodEdg = transform.Find("GameUI_Canvas/BloodEdg").GetComponent<BloodEdg>();
			}
			//BOSS血条
			if(null != transform.Find("GameUI_Canvas/BossUI")){
				bossUICtrl = transform.Find("GameUI_Canvas/BossUI").GetComponent<BossUICtrl>();
			}
			//复活界面
			if(null != transform.Find("GameUI_Canvas/ReviveUIMgr")){
				reviveUIMgr = transform.Find("GameUI_Canvas/ReviveUIMgr").GetComponent<ReviveUIMgr>();
			}
			//桥面提示
			if(null != transform.Find("GameUI_Canvas/GameUI/stage_name")){
				stageName = transform.Find("GameUI_Canvas/GameUI/stage_name").GetComponent<StageName>();
			}

			//其他UI
			if (null != transform.Find ("Other_Canvas")) {
				otherUICanvas = transform.Find ("Other_Canvas");
			}
			//对话层
			if(null != transform.Find("Other_Canvas/Dialog")){
				dialog_layer = transform.Find("Other_Canvas/Dialog");
			}
			if(null != transform.Find("Other_Canvas/PotionTipsMgr")){
				potionTipMgr = transform.Find("Other_Canvas/PotionTipsMgr").GetComponent<PotionTipsMgr>();
			}
			if(null != transform.Find("Other_Canvas/TipBoxMgr")){
				tipBoxMgr = transform.Find("Other_Canvas/TipBoxMgr").GetComponent<TipBoxMgr>();
			}
			if(null != transform.Find("Other_Canvas/MoneyValueMgr")){
				moneyValueMgr = transform.Find("Other_Canvas/MoneyValueMgr").GetComponent<MoneyValueMgr>();
			}

			//菜单层
			if (null != transform.Find ("Menu_Canvas")) {
				menuUICanvas = transform.Find ("Menu_Canvas");
			}
			if (null != transform.Find ("Menu_Canvas/PauseMenu")) {
				pauseMenu = transform.Find ("Menu_Canvas/PauseMenu").GetComponent<PauseMenu> ();
			}
			if (null != transform.Find ("Menu_Canvas/GameOverAnim")) {
				gameOverAnim = transform.Find ("Menu_Canvas/GameOverAnim").GetComponent<GameOverAnim> ();
			}
			if (null != transform.Find ("Menu_Canvas/GameOverMenu")) {
				gameOverMenu = transform.Find ("Menu_Canvas/GameOverMenu").GetComponent<GameOverMenu> ();
			}
			if (null != transform.Find ("Menu_Canvas/SettingUI")) {
				settingUI = transform.Find ("Menu_Canvas/SettingUI").GetComponent<SettingUI> ();
			}
			if (null != transform.Find ("Menu_Canvas/ManualUI")) {
				manualUI = transform.Find ("Menu_Canvas/ManualUI").GetComponent<ManualUI> ();
			}


			//过渡UI层
			if(null != transform.Find("Forward_Canvas/SceneChangeAnim")){
				sceneChange = transform.Find("Forward_Canvas/SceneChangeAnim").GetComponent<SceneChange>();
			}
			if (null != transform.Find ("Forward_Canvas")) {
				forwardCanvas = transform.Find ("Forward_Canvas");
			}
			if (null != transform.Find ("Forward_Canvas/LoadingIcon")) {
				loadingIcon = transform.Find ("Forward_Canvas/LoadingIcon").gameObject;
			}

			//成就ui
			if (null != transform.Find ("RecordUI")) {
				recordUI = transform.Find ("RecordUI").GetComponent<RecordUI> ();
			}
			//大神ui
			if(null != transform.Find("GeniusUI")){
				geniusUI = transform.Find("GeniusUI").GetComponent<GeniusUI>();
			}

			if(null != transform.Find("StatisticsUI")){
				statisticsUI = transform.Find("StatisticsUI").GetComponent<StatisticsUI>();
			}



			if(null != transform.Find("LocalCoopUI")){
				localCoopUI = transform.Find("LocalCoopUI").GetComponent<LocalCoopUI>();
			}

			if(null != transform.Find("OnlineCoopUI")){
				onlineCoopUI = transform.Find("OnlineCoopUI").GetComponent<OnlineCoopUI>();
			}

			if (null != transform.Find("StartGame"))
			{
				starGameUI = transform.Find("StartGame").GetComponent<StartGameUI>();
			}

			if(null != transform.Find("MainMenu")){
				mainMenu = transform.Find("MainMenu").GetComponent<MainMenu>();
			}

			if(null != transform.Find("PVPMenu")){
				localPvPMenu = transform.Find("PVPMenu").GetComponent<UI_LocalPVPMenu>();
			}
		
			if(null != transform.Find("LanCoopUI")){
				lanCoopUI = transform.Find("LanCoopUI").GetComponent<LanCoopUI>();
			}

			if(null != transform.Find("GameLobbyUI")){
				gameLobbyUI = transform.Find("GameLobbyUI").GetComponent<UIGameLobby>();
			}

			if(null != transform.Find("GameRoomUI")){				
				gameRoomUI = transform.Find("GameRoomUI").GetComponent<UIGameRoom>();
            }

			if(null != transform.Find("OffLineUI")){
				offLineUI = transform.Find("OffLineUI").GetComponent<OffLineUI>();
			}

            if (null != transform.Find("PVP_StatisticsUI"))
            {
                localPvPStatisticUI = transform.Find("PVP_StatisticsUI").GetComponent<UI_PVPStatistic>();
            }

            // Must run after the lookups, because Init resizes gameUI, bloodEdg, bossUICtrl and
            // geniusUI only when they were found.
            Init();

		}

		void Init()
		{
			int height,width ;
			// Convert.ToSingle avoids integer division. If the screen is relatively taller than
			// 16:9, the width stays 1920 and the height grows; otherwise the height stays 1080 and
			// the width grows. For example, 1920x1200 gives 1920x1200, 2560x1080 gives 2560x1080,
			// and 1280x720 (equal ratio, so the else branch) gives 1920x1080.
			if(Convert.ToSingle(Screen.height) /Screen.width > Convert.ToSingle(ManualHeight) /ManualWidth){
				height = Mathf.RoundToInt(Convert.ToSingle(ManualWidth) /Screen.width * Screen.height) ;
				width = ManualWidth ;
			}else{
				height = ManualHeight ;
				width = Mathf.RoundToInt(Convert.ToSingle(ManualHeight) /Screen.height * Screen.width) ;
			}

			// Sizes the root itself; the same size is then copied to each full-screen panel that
			// exists.
			this.GetComponent<RectTransform>().sizeDelta = new Vector2(width,height);

			if(null != gameUI){
				gameUI.GetComponent<RectTransform>().sizeDelta = new Vector2(width,height);
			}

			if(null != bloodEdg){
				bloodEdg.GetComponent<RectTransform>().sizeDelta = new Vector2(width,height );
			}

			if(null != bossUICtrl){
				bossUICtrl.GetComponent<RectTransform>().sizeDelta = new Vector2(width,height);
			}
			if (null != geniusUI) {
				// Only the panel's "bg" child is stretched, not the panel itself.
				geniusUI.transform.Find("bg").GetComponent<RectTransform>().sizeDelta = new Vector2 (width, height);
			}

			//UI摄像机的缩放比例

			if (uiCamera != null) {
				// orthographicSize is half the visible height in world units, so height/200 shows
				// height/100 units, i.e. 100 of these pixels per unit; for example, 1080 gives
				// 5.4.
				uiCamera.orthographicSize = height / 200f;
			}

		}
			

		//全局拉伸图片函数，用于物品道具等中使用，传入需要被拉伸的图片和图片的资源
		public static void SpriteScale(Image image, Sprite sprite, int iconMaxSize)
		{
			// With no sprite, the Image falls back to its native size.
			if (sprite == null)
			{
				image.SetNativeSize();
				return;
			}
			// Sprite rect is in texture pixels; its aspect ratio decides which side is clamped to
			// iconMaxSize.
			Rect rect = sprite.rect;
			if (rect.width > iconMaxSize && rect.height > iconMaxSize)
			{
				// Landscape keeps width at iconMaxSize. For example, 150x100 with a max of 64
				// gives 64x42.7, while 300x100 (ratio 3, above 2) gives 76.8x25.6. Strips longer
				// than 2:1 or 1:2 get a 1.2x boost so their thin side stays visible.
				float ratio = rect.width / rect.height;
				if (ratio > 1)
				{
					if (ratio > 2)
					{
						image.rectTransform.sizeDelta = new Vector2(iconMaxSize * 1.2f, iconMaxSize / ratio * 1.2f);
					}
					else
					{
						image.rectTransform.sizeDelta = new Vector2(iconMaxSize, iconMaxSize / ratio);
					}
				}
				else
				{
					if (ratio < 0.5)
					{
						image.rectTransform.sizeDelta = new Vector2(iconMaxSize * ratio * 1.2f, iconMaxSize * 1.2f);
					}
					else
					{
						image.rectTransform.sizeDelta = new Vector2(iconMaxSize * ratio, iconMaxSize);
					}
				}
			}
			else if (rect.width > iconMaxSize)
			{
				float ratio = rect.width / rect.height;
				if (ratio > 2)
				{
					image.rectTransform.sizeDelta = new Vector2(iconMaxSize * 1.2f, iconMaxSize / ratio * 1.2f);
				}
				else
				{
					image.rectTransform.sizeDelta = new Vector2(iconMaxSize, iconMaxSize / ratio);
				}
			}
			else if (rect.height > iconMaxSize)
			{
				float ratio = rect.width / rect.height;
				if (ratio < 0.5)
				{
					image.rectTransform.sizeDelta = new Vector2(iconMaxSize * ratio * 1.2f, iconMaxSize * 1.2f);
				}
				else
				{
					image.rectTransform.sizeDelta = new Vector2(iconMaxSize * ratio,iconMaxSize);
				}
			}
			else
			{
				image.SetNativeSize();
			}
		}



		// Notify接口的实现，唯一作用是对自己感兴趣的消息进行处理
		public void onNotify(ObEvent obEvent) {
			switch (obEvent.type) {
			}
		}
		/// <summary>
		/// Waits until the frame's rendering is done, then forces every Canvas to rebuild its
		/// layout, so sizes changed during the frame are applied.
		/// </summary>
		private IEnumerator DelayUpdateCanva()
		{
			yield return new WaitForEndOfFrame();

			Canvas.ForceUpdateCanvases();
		}

		private void SetTextLanguage()
		{
		}
	    
		/// <summary>
		/// Returns quietly when no LoadingIcon child was found.
		/// </summary>
		public void SetLoadingIcon(bool bActive)
		{
			if(loadingIcon == null)
				return;

			if(_isShowLoading)
				loadingIcon.SetActive(bActive);
			else 
				loadingIcon.SetActive(false);
		}

		//不进行设置自身sub的话，需要在这里调用
		void OnDestroy ()
		{
			// Runs when the root is destroyed, including when a newer UIMgr's Awake destroys this
			// one.
			ClearSelfFromSub () ;
		}
		//清除Sub,只有高级组件或者主组件才有可能会进行清除，一般Unity主动会对自身和自身进行回收
		public void ClearSelfFromSub ()
		{
	    


		}

		void OnApplicationFocus(bool focusStatus)
		{
			// Unity calls this when the application gains or loses focus.
			isFocuse = focusStatus;
		}

	}

}
