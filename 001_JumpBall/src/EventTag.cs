using UnityEngine;

/// <summary>
/// Names of analytics events. The codes go to the analytics backend, so a code must never change
/// once its event has been sent.
/// </summary>
public class EventTag
{
    /// <summary>
    ///				Event list
    /// </summary>
    ///	•	1、App launched： Log which server user enter the menu
    public static string GAME_LOADED = "JBM01";

    //	•	2、FB  login and return struct FBData
    public static string FB_LOGIN_BUTTON = "JBM02";
    public static string FB_LOGIN_RETURN = "JBM03";

    //	•	3.2、Click play button
    public static string PLAY_BUTTON = "JBM04";

    //	•	3.3、Click settings button
    public static string SETTING_BUTTON = "JBM05";

    //	•	3.4、Click survey button
    public static string SURVEY_BUTTON = "JBM06";

    //  •   New：City page add tab to change game area
    public static string FB_PAGE_BUTTON = "JBM07";


    //•   5.1、Twitter button
    public static string TWTR_BUTTON = "JBM08";

    //	•	5.2、Reddit button
    public static string RDT_BUTTON = "JBM09";

    //	•	5.3、Youtube button
    public static string YOUTUBE_BUTTON = "JBM10";


    //	•	4、Main scene loaded successfully
    public static string GAME_SCENE_LOADED = "JBG01";

    //	•	6.1、Long press jump button
    public static string LONG_PRESS_JUMP = "JBG02";

    //	•	6.2、Fall within attack range
    public static string FALL_ATTACK_RANAGE = "JBG03";

    //	•	6.3、Killed others
    public static string KILLED_OTHERS = "JBG04";

    //	•	6.4、Attacked others
    public static string ATTACKED_OTHERS = "JBG05";

    //	•	6.5、Get attacked
    public static string GET_ATTACKED = "JBG06";

    //	•	6.6、Get killed
    public static string GET_KILLED = "JBG07";

    //	•	6.7、Move onto other map area
    public static string MOVE_ONTO_OTHER_AREA = "JBG08";

    //	•	6.8、Jump frequency
    public static string JUMP_FREQUENCY = "JBG09";

    //	•	6.9、Pickup rate when produced
    public static string PRODUCE_PICKUP_RATE = "JBG10";

    //	•	6.10、Pickup rate in eaten by someone
    public static string EAT_PICKUP_RATE = "JBG11";

    //	•	6.11、Crown being showned
    public static string SHOW_CROWN = "JBG12";

    //	•	6.12、Get the crown
    public static string GET_CROWN = "JBG13";

    //	•	6.13、Lost the crown
    public static string LOSE_CROWN = "JBG14";

    //	•	6.14、Map shake
    public static string MAP_SHAKE = "JBG15";

    //	•	6.15、Time spent on each game
    public static string GAME_TIME = "JBG16";

    //	•	6.16、Quit game
    public static string QUIT_GAME_BUTTON = "JBG17";

    //	•	6.17、Match over
    public static string MATCH_OVER = "JBG18";

    //	•	6.18、Share
    public static string SHARE = "JBG19";

    //	•	6.19、Play again
    public static string PLAY_AGAIN = "JBG20";

    //  •   customize timer error
    public static string CUSTOM_TIMER_ERROR = "JBG21";

    //goodBye死亡界面投放可以后，要额外记录玩家是主动退出还是30秒后倒计时退出

    //  •   player choose leave after death
    public static string DEAD_LEAVE = "JBG22";

    //  •   player choose respawn after death
    public static string DEAD_RESPAWN = "JBG23";

    /// <summary>
    /// Sent when the connection drops during a match.
    /// </summary>
    public static string IN_GAME_DISCONNECT = "JBG24";


    //	•	7、GlobalPing. Return _ping
    public static string GLOBAL_PING = "JBT01";

    //	•	9、FPS. Return _fps
    public static string GAME_FPS = "JBT02";

    //	•	6.4、Begin retry after server disconnected/exited/exceptions
    public static string BEGIN_RETRY = "JBT03";

    //	•	6.5、Network fail event. Returns cause for failure
    public static string NETWORK_FAIL = "JBT04";

    //  •   user nickname
    public static string USER_NICKNAME = "JBT05";

    //  •   Server region choose event. name = JumpRegion
    public static string REGION_CHOOSE = "JBT06";

    //  •   Language choose event. name = JumpLanguageCode
    public static string LANG_CHOOSE = "JBT07";

    //  •   Enter the game by link. name = link url
    public static string LINK_ENTER = "JBT08";

    //  •   Facebook info.
    public static string FB_DATA = "JBT09";

    //  •   After ask push, user reply
    public static string ASK_PUSH_REPLY = "JBT10";

    //  •   After ask rate, user reply
    public static string ASK_RATE_REPLY = "JBT11";

    //  •   Ask another time to rate
    public static string ASK_RATE_SHOW = "JBT12";

    //  Guide  newbie guide events

    //  •   next btn click after step 1
    public static string GUIDE_NEXT_MOVE = "JBR01";

    //  •   next btn click after step 2
    public static string GUIDE_NEXT_JUMP = "JBR02";

    //  •   next btn click after step 3
    public static string GUIDE_NEXT_WIN = "JBR03";

    //  •   join the game after guide
    public static string ENTER_GAME = "JBR04";

    //  Join guide events

    //  •   btn click join room
    public static string CLICK_JOIN_ROOM = "JBR05";

    //  •   btn click create room
    public static string CLICK_CREATE_ROOM = "JBR06";

    //  •   btn click share room
    public static string SHARE_ROOM = "JBR07";

    //  Item shop events
    //  •   open item shop
    public static string ENTER_STORE = "JBS01";

    //  •   response from pay center
    public static string BUY_RESPONSE = "JBS02";

    //  •   goods ad show
    public static string AD_SHOW = "JBS03";

    //  •   goods ad count reach the limit
    public static string AD_REACH_LIMIT = "JBS04";

    //  •   item shop item click
    public static string CLICk_ITEM_SHOP = "JBS05";

    //  •   item shop item wear
    public static string WEAR_ITEM_SHOP = "JBS06";

    //  •   pregame guide item color and hat click
    public static string CLICK_COLOR_PREGAME = "JBS07";


    //  AR events

    public static string AR_BLUETOOTH = "JBAR01";
    public static string AR_CAMERA = "JBAR02";
    public static string AR_LOCATION = "JBAR03";
    public static string AR_MENU_CLICK = "JBAR04";
    public static string AR_FIND_GAME = "JBAR05";

    //  Beginner phase events

    public static string BEGINNER_PHASE_GO = "JBB01";       // "to phase %d" %d is phase index
    public static string BEGINNER_VIDEO = "JBB02";          // "open video" "finish watching video"
    public static string BEGINNER_CHEST_OPEN = "JBB03";
    /// <summary>
    /// Status is 0 when the phase starts and 1 when it is done.
    /// </summary>
    public static string BEGINNER_PHASE_CURRENT = "JBB04";  // "phase index:%d status:%d" index: 阶段id  status:阶段开始 、完成 状态（0：开始，1：完成）

    /// <summary>
    /// Events from here on use plain names instead of codes.
    /// </summary>
    public static string BNOUS_REWARD_AD = "game_checking";

    public static string SKIN_REWARD_AD = "skin_reward_ad";

    public static string TILE_REWARD_AD = "tile_reward_ad";

    public static string ITEM_REWARD_AD = "item_reward_ad";

    public static string SKIN_NO_COIN_REWARD_AD = "skin_no_coin_reward_ad";

    //----router--jump-sence----------------------------------------------
    public static string JB_OPEN_MAIN = "game_wakeup";

    public static string JB_BACK_MAIN = "game_back_main";

    public static string OFFLINE_GAME_REBORN = "game_offline";

    public static string GAME_FREE_MAIN = "game_free_main";

    public static string GAME_REVICE_STORE = "game_revive_store";

    public static string GAME_TREASURE_STORE = "game_treasure_store";
    //---------------------------------------------------------------------
}
