using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

internal partial class LocationForm : GuiForm
{
    private GuiControl ljoystick;                      //Левый джойстик
    private GuiControl ljoystickPad;                   //Сеть левого джойстика
    private GuiControl rjoystick;                      //Правый джойстик
    private GuiControl touchPad;                       //Панель для первых двух джойстиков
    private GuiControl moveTouchPad;                   //Панель для джойстика в move-режиме
    private GuiControl birdPadCount;                   //Контрол количества птиц
    private GuiControl tutorialInfo;                   //Контрол туториала
    private GuiControl achievementInfo;                //Контрол ачивки
    private GuiControl guiBulletsPadCount;             //Напечатанные патроны
    private Button ammoPad;                     //Кнопка патронов
    private Button birdPad;                     //Кнопка птиц
    private Button healthPad;                   //Кнопка бутылки здоровья
    private Button energyPad;                   //Кнопка бутылки энергии
    private Button ammoPadEmerald;                //Кнопка патронов с изумрудами
    private Button birdPadEmerald;                //Кнопка птиц с изумрудами
    private Button healthPadEmerald;              //Кнопка бутылки здоровья с изумрудами
    private Button energyPadEmerald;              //Кнопка бутылки энергии с изумрудами
    private Button pauseButton;                 //Кнопка засыпа
    private Button fsButton;                    //Кнопка перевода на весь экран
    private Button infoPanel;                   //Кнопка информации
    private Button teamPanel;                   //Кнопка информации о команде
    private Image health;                       //Полоска здоровья
    private Text firstScore;                   //Лучшая команда
    private Text yourScore;                    //Ваша команда
    private Text firstScoreVal;                //Очки лучшей команды
    private Text yourScoreVal;                 //Очки вашей команды
    private Text timerText;                    //Текст таймера
    private Text textAmmoCount;                //Количество патронов
    private Text textBirdCount;                //Количество птиц
    private Text textHealthCount;              //Количество бутылок здоровья
    private Text textEnergyCount;              //Количество бутылок энергии
    private Text textAmmoCountEmerald;            //Количество патронов с изумрудами
    private Text textBirdCountEmerald;            //Количество птиц с изумрудами
    private Text textHealthCountEmerald;          //Количество бутылок здоровья с изумрудами
    private Text textEnergyCountEmerald;          //Количество бутылок энергии с изумрудами
    private Text tutorialText;                 //Текст в туториале
    private Text achievementText;              //Название ачивки
    private Text teamTopScore;                 //Очки верхней команды
    private Text teamBottomScore;              //Очки нижней команды
    private Text dailyQuestTitle;
    private Text dailyQuestDescription;
    private Text dailyQuestProgress;
    private Text killText;
    private Text comboText;
    private Image healthIcon;                  //Иконка бутылки здоровья
    private Image energyIcon;                  //Иконка бутылки энергии
    private Image ammoIcon;                    //Иконка патронов
    private Image birdIcon;                    //Иконка птиц
    /// <summary>
    /// The glow images are kept apart from the plain icons so the animation can change them without
    /// touching the base icon.
    /// </summary>
    private Image healthGlowIcon;              //Иконка бутылки здоровья для анимации
    private Image energyGlowIcon;              //Иконка бутылки энергии для анимации
    private Image ammoGlowIcon;                //Иконка патронов для анимации
    private Image birdGlowIcon;                //Иконка птиц для анимации
    private Image teamTopRedBack;              //Красный фон верхней команды
    private Image teamTopBlueBack;             //Синий фон верхней команды
    private Image teamBottomRedBack;           //Красный фон нижней команды
    private Image teamBottomBlueBack;          //Синий фон нижней команды
    private Image dailyBgGreenImage;
    private Image dailyBgRedImage;
    private Sprite turret;                     //Иконка турели
    /// <summary>
    /// The full-screen button has both an Image and a Sprite for each state, one pair for entering
    /// full screen and one for leaving it.
    /// </summary>
    private Image ifsIn;                       //Иконка кнопки включения режима весь экран
    private Sprite fsIn;                       //Иконка кнопки включения режима весь экран
    private Image ifsOut;                      //Иконка кнопки выключения режима весь экран
    private Sprite fsOut;                      //Иконка кнопки выключения режима весь экран
    private Image achievementIcon;             //Иконка ачивки
    private Text ratingInfoText;
    private Image targetIcon;
    private Image targetPerson;
    private Text targetCount;
    private Text targetPersonName;
    private Animator ratingInfoAnimator;
    private Animator dailyQuestAnimator;
    private Animator targetPanelAnimator;
    
    /// <summary>
    /// Each consumable (health, energy, ammo and birds) has its own cooldown controller, so
    /// cooldowns do not share state.
    /// </summary>
    private CooldownController healthCooldown;
    private CooldownController energyCooldown;
    private CooldownController ammoCooldown;
    private CooldownController birdCooldown;
    
    private Animator timerAnimator;          //Аниматор таймера
    private Animator healthAnimator;         //Аниматор бутылки здоровья
    private Animator birdsPadAnimator;       //Аниматор кнопки птиц
    private Animator attackJoystickAnimator; //Аниматор правого джойстика
    private Animator moveJoystickAnimator;   //Аниматор левого джойстика
    private Animator tutorialInfoAnimator;   //Аниматор туториала
    private Animator achievementInfoAnimator; //Аниматор ачивки
    private Animator bloodScreenAnimator;    //Аниматор анимации размытия краёв при потере здоровья
    private Animator healthBottleAnimator;   //Анимация бутылки, когда у пользователя максимальное кол-во бутылок
    private Animator energyBottleAnimator;   //Анимация бутылки, когда у пользователя максимальное кол-во бутылок
    private Animator damageMarkerAnimator;   //Аниматор индикатора места нанесения повреждений внизу экрана
    private Animator crosshairHitAnimator;   //Аниматор анимации красного круга при пападении в кого-либо
    private Animator killTextAnimator;
    private Animator comboTextAnimator;
    
    private GuiControl currentInfoPanel;     //Текущая информационная панель
    private GuiControl currentMessage;       //Текущее сообщение
    private GuiControl currentText;          //Текущий тескст
    private GuiControl currentImage;         //Текущее изображение

    /// <summary>
    /// Both chat lists are created with the form, so code may add to them without a null check.
    /// </summary>
    private List<ChatMessageFrame> chateMessageFrameList = new List<ChatMessageFrame>();

    private List<ChatMessageInfo> chatMessageInfoList = new List<ChatMessageInfo>();
    
    private GuiControl ammoGoldIcon;
    private GuiControl ammoEmeraldIcon;
    private GuiControl birdGoldIcon;
    private GuiControl birdEmeraldIcon;
    private GuiControl healthGoldIcon;
    private GuiControl healthEmeraldIcon;
    private GuiControl energyGoldIcon;
    private GuiControl energyEmeraldIcon;
    
    private RectTransform crosshairRed;      //Красный прицел
    private RectTransform crosshairWhite;    //Белый прицел
    private RectTransform crosshairHit;      //Прицел при попадании
    private RectTransform damageArrow;       //Указатель стороны нанесения урона

    /// <summary>
    /// A Vector3 struct; it starts as the zero vector, not null.
    /// </summary>
    private Vector3 crosshairPosition;

    /// <summary>
    /// The tutorial start flag begins false, and so does the pending finish flag.
    /// </summary>
    private bool tutorialStartWasSent = false;
    private bool needToSendFinishTutorial = false;

    protected UserInputManager inputManager;
    protected AppConfig config;
    protected YandexMetrica metrica;

    /// <summary>
    /// Starts at -1, which no item count can equal, so it marks "no count known yet". Starting it
    /// at 0 would make "not yet known" look the same as an empty stock.
    /// </summary>
    private int ammoCount = -1;
    /// <summary>
    /// Unlike ammoCount, this starts at 0 rather than -1, so no "unknown" state exists for birds.
    /// </summary>
    private int birdCount = 0;
    private bool isTimerStarted = false;
    private bool isTimerAnimationStarted = false;
    private bool isHealthAnimationStarted = false;
    private bool isBlood25AnimationStarted = false;
    private bool isBlood50AnimationStarted = false;
    private bool wasPressed = false;
    private bool itemIconsInited = false;
    private bool isPotionAnimationInited = false;
    private bool isTimerPaused = false;
    private int lastTurretCount = 0;
    /// <summary>
    /// -1 is the "not yet known" marker for the potion count, outside the range of any real number
    /// of bottles.
    /// </summary>
    private int currentHealthPotions = -1;
    /// <summary>
    /// Same -1 "not yet known" marker as the health potion count.
    /// </summary>
    private int currentEnergyPotions = -1;
    /// <summary>
    /// -1 means no ammo id has been recorded yet; real ids are compared against this marker.
    /// </summary>
    private int currentAmmoId = -1;
    /// <summary>
    /// Defaults to 0, a time already past at startup, so no hit circle is pending at first.
    /// </summary>
    private float endCrosshaitHitTime;          //Время таймера красного круга в прицеле при попадании
    private Entity mainHero;
    /// <summary>
    /// Starts true, so the game session counter is due for incrementing before anything clears the
    /// flag.
    /// </summary>
    private bool needIncrementGameSessionCounter = true;
    private bool isFirstGameSession;
    private GuiControl ratingHearthPanel;
    private GuiControl numPanel;
    private GuiControl goldPanel;
    private Text ratingText;
    private Text ratingValue;
    private Text ratingGuildValue;
    private Text ratingLifeText;
    private Text goldText;
    private Animator ratingArrowAnimator;
    private Animator ratingGuildArrowAnimator;
    private Animator goldTextAnimator;
    private GuiControl ratingBar;
    private GuiControl ratingGuildBar;
    /// <summary>
    /// The rating timers all start at zero, with their display flags off.
    /// </summary>
    private float timeTillMidnight = 0f;
    private float ratingTime = 0;
    private bool showRatingTimer = false;
    private float changeRatingTime = 0;
    private bool showRatingDeferred = false;
    private int newRating = 0;
    private bool newInRating = false;
    /// <summary>
    /// The init and tutorial timestamps start at -1, so a value of zero or more means the moment
    /// has actually been recorded.
    /// </summary>
    private float startInitGameTime = -1.0f;
    private float finishInitGameTime = -1.0f;
    private float tutorialFinishStartTime = -1.0f;
    private float tutorialFinishFinishTime = -1.0f;
    /// <summary>
    /// -1 means the daily quest panel has no show time recorded yet.
    /// </summary>
    private float dailyQuestShowTime = -1.0f;
    /// <summary>
    /// Starts true, so the daily form is due to be shown until this is cleared.
    /// </summary>
    private bool needShowDailyForm = true;
    /// <summary>
    /// Player and guild ratings use -1 for "not received yet", while newRating starts at 0, so the
    /// two markers differ.
    /// </summary>
    private int currentRating = -1;
    private int currentGuildRating = -1;
    private int newGuildRating = -1;
    /// <summary>
    /// Login ids here use -1 for "no winner known yet".
    /// </summary>
    private int currentWinnerLoginId = -1;

    private IJoystick ljstk;                    //Левый джойстик

    /// <summary>
    /// Items are keyed by int; adding a key twice through Dictionary.Add throws, while the indexer
    /// overwrites.
    /// </summary>
    private Dictionary<int, ShopItem> locationItems = new Dictionary<int, ShopItem>();
    private GameAnalytics gameAnalytics;
    private bool haveTutorial = false;
    private bool isTimerAlarm = false;
    private NicknameVerificator nicknameVerificator;
    private TutorialManager tutorialManager;
    private IAchievementNotifier achievementNotifier;
    private bool deferredSaveSettings = false;
    private bool isAchievementActive = false;

    /// <summary>
    /// The quest notification list, quest dictionary and achievement queue start empty but never
    /// null. The queue hands out achievements in the order they were added.
    /// </summary>
    private List<DailyQuest> dailyQuestNotifications = new List<DailyQuest>();

    private Dictionary<int, DailyQuest> dailyQuestDataList = new Dictionary<int, DailyQuest>();
   
    private Queue<AchievementData> achievementsQueue = new Queue<AchievementData>();
    
    private bool lowAmmoTutorialInited = false;

    /// <summary>
    /// None means no item is currently flagged as empty.
    /// </summary>
    private LocationItem CurrentEmptyItem = LocationItem.None;
    /// <summary>
    /// -1 means no purchase attempt is pending.
    /// </summary>
    private int TryToButItemId = -1;
    /// <summary>
    /// Alerts start enabled.
    /// </summary>
    private bool showAlert = true;
    private LocationItem itemType = LocationItem.None;
    /// <summary>
    /// -1 means no leader is known yet.
    /// </summary>
    private int leaderLoginId = -1;

    #region Descriptions
    /// <summary>
    /// Номер бутылки для смены дескрипшена
    /// </summary>
    private const int spaceSize = 30;

    /// <summary>
    /// Время скрытия полоски здоровья
    /// </summary>
    private const float HEALTH_BAR_HIDE_TIME = 10.0f;
    #endregion

    #region Constants for tutorial finish
    /// <summary>
    /// Минимальное время ожидания после выдачи патронов в туториале (в секундах)
    /// </summary>
    private const int tutorialFinishWaitTime = 2;
    #endregion

    #region Constants and variables for joystick sprites
    /// <summary>
    /// Joystick geometry is in whole units. The base joystick is 320 by 320, a square, as are the
    /// 210 stick and the 200 jump joystick; keep width and height equal if the controls must stay
    /// round.
    /// </summary>
    private const int JOYSTICK_X_OFFSET = 200;
    private const int JOYSTICK_Y_OFFSET = 100;
    private const int JOYSTICK_WIDTH = 320;
    private const int JOYSTICK_HEIGHT = 320;

    /// <summary>
    /// The stick offsets are 56 larger than the base offsets in both axes (256 - 200, 156 - 100),
    /// so the stick and the base move by the same amount if both are changed together.
    /// </summary>
    private const int MOVE_JOYSTICK_STICK_X_OFFSET = 256;
    private const int MOVE_JOYSTICK_STICK_Y_OFFSET = 156;
    private const int MOVE_JOYSTICK_STICK_WIDTH = 210;
    private const int MOVE_JOYSTICK_STICK_HEIGHT = 210;

    /// <summary>
    /// The X offset is negative, unlike the other two joysticks, so this control sits on the
    /// opposite side from their offsets: -650 against +200.
    /// </summary>
    private const int JUMP_JOYSTICK_X_OFFSET = -650;
    private const int JUMP_JOYSTICK_Y_OFFSET = 70;
    private const int JUMP_JOYSTICK_WIDTH = 200;
    private const int JUMP_JOYSTICK_HEIGHT = 200;
    #endregion

    #region Crosshair sizes
    /// <summary>
    /// Задержка скрытия прицела (для анимации)
    /// </summary>
    private const float CROSSHAIR_HIDE_TIME = 0.5f;
    #endregion

    /// <summary>
    /// Угол камеры по умолчанию
    /// </summary>
    private const float DEFAULT_CAMERA_ANGLE = 180;

    /// <summary>
    /// Длительность работы таймера как триггера обновления рейтинга
    /// </summary>
    private const float RATING_TIME_ClOCK = 5f;

    /// <summary>
    /// Длительность текста о получении рейтинга
    /// </summary>
    private const float RATING_TIME_TEXT = 60;

    /// <summary>
    /// Длительность текста о окончании турнира
    /// </summary>
    private const float RATING_TOURNAMENT_LIFE = 30;

    /// <summary>
    /// Длительность таймера анимации обновления рейтинга (работает после таймера начала)
    /// Поэтому реальная анимация длится в два раза дольше
    /// </summary>
    private const float RATING_ANIM_TIME = 3;

    /// <summary>
    /// Длительность текста до окончания турнира
    /// </summary>
    private const float RATING_TOURNAMENT_TEXT = 30f;

    /// <summary>
    /// Длительность информационного окна
    /// </summary>
    private const float RATING_INFO_TIME = 5;

    /// <summary>
    /// Количество показанных ачивок
    /// </summary>
    private const int MAX_TITLES_COUNT = 10;

    /// <summary>
    /// Длительность отображения ежедневных заданий
    /// </summary>
    private const float DAILY_QUEST_SHOW_TIME = 4.0f;

    /// <summary>
    /// The value is above int.MaxValue, so it needs the uint type and the u suffix; declared as an
    /// int constant it would not compile. It is public, so other classes can read it and changing
    /// it affects them too.
    /// </summary>
    public const uint PRICE_COLOR_GOLD = 0xFFFFAD00u;
    /// <summary>
    /// Same type rule as the gold price colour; the two constants must stay distinct values so gold
    /// and emerald prices can be told apart.
    /// </summary>
    public const uint PRICE_COLOR_EMERALD = 0xFF35F9B4u;

    public const float SHOW_LOW_AMMO_ALERT_TIME = 5.0f;

    /// <summary>
    /// Title frames are held in two collections: a stack and the usedTitles list. The same pairing
    /// is used for indicator frames.
    /// </summary>
    private Stack<PlayerTitleFrame> frames = new Stack<PlayerTitleFrame>();
    private List<PlayerTitleFrame> usedTitles = new List<PlayerTitleFrame>();

    private Stack<PlayerIndicatorHolderFrame> indicatorFrames = new Stack<PlayerIndicatorHolderFrame>();
    private List<PlayerIndicatorHolderFrame> usedIndicators = new List<PlayerIndicatorHolderFrame>();

    #region Sender compare class

    /// <summary>
    /// Static, so one comparer instance is created once per type and shared by every LocationForm;
    /// any state stored in it would leak between forms.
    /// </summary>
    private static LocationStatisticInfoComparer locationStatisticInfoComparer = new LocationStatisticInfoComparer();
    private static LocationSurvivalInfoComparer locationSurvivalInfoComparer = new LocationSurvivalInfoComparer();

    #endregion

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Location; }
    }

    public override FormType Type
    {
        get { return FormType.Location; }
    }

    public override string PrefabName
    {
        // The prefab is found by this literal alone; renaming the class or file does not change
        // it.
        get { return "LocationForm"; }
    }

    #region Mobile chat properites

    private ChatInputFrame chatInputFrame;
    private bool isChatInputActive = false;
    private bool chatDisabled = false;
    private bool mobileChatActive = false;

    #endregion


    #region Notifications

    private bool isPlayerDataActive = false;
    private bool notificationActive = false;
    private bool notificationHiding = false;
    private bool deferredShowDailyQuests = false;

    #endregion

    #region Properties

    /// <summary>
    /// Never returns null. With no achievement text or no TextControl on it, callers get an empty
    /// string and must treat that as "no template".
    /// </summary>
    private string achievementTemp
    {
        get
        {
            if (achievementText != null)
            {
                var textControl = achievementText.GetComponent<TextControl>();
                if (textControl != null)
                    return textControl.TemplateText;
            }

            return string.Empty;
        }
    }

    #endregion

    #region GuiForm members

    /// <summary>
    /// This form supplies no default control, so the base class gets null here.
    /// </summary>
    protected override GameObject GetDefaultGuiControl()
    {
        return null;
    }

    #endregion

    #region AmmoInRun

    private float showLowAmmoAlertTime = 0;
    /// <summary>
    /// Starts at Finish, so the form begins as if no tutorial step is active.
    /// </summary>
    private TutorialStep currentTutorialStep = TutorialStep.Finish;
    private bool isTargetRecieved = false;
    /// <summary>
    /// These four flags start false, so the first zero stock of each item type has not yet been
    /// noted.
    /// </summary>
    private bool firstCheckedZeroAmmo = false;

    private bool firstCheckedZeroBirds = false;
    private bool firstCheckedZeroHealthBottle = false;
    private bool firstCheckedZeroEnergyBottle = false;

    #endregion

    /// <summary>
    /// The dependencies are stored without null checks, so a null argument only fails at its first
    /// use.
    /// </summary>
    public LocationForm(FormManager formManager, UserInputManager inputManager, AppConfig config, NetworkManager networkManager,
        EntityManager entityManager, PlayerPersistentData playerData, GameAnalytics gameAnalytics,
        NicknameVerificator nicknameVerificator, TutorialManager tutorialManager, IAchievementNotifier achievementNotifier, YandexMetrica metrica)
        : base(formManager, networkManager, entityManager, playerData)
    {
        this.inputManager = inputManager;
        this.config = config;
        this.gameAnalytics = gameAnalytics;
        this.nicknameVerificator = nicknameVerificator;
        this.tutorialManager = tutorialManager;
        this.achievementNotifier = achievementNotifier;
        this.metrica = metrica;
    }

    private bool waitingForLoginId = false;

    private GuiControl chatMessagePanel;

    /// <summary>
    /// Caps the chat at 4 messages; the frame and info lists are the collections it applies to.
    /// </summary>
    private const int MAX_CHAT_MESSAGE = 4;
}
