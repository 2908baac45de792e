/*
 * Translates the mod's English settings and notification texts into one of ten languages. Each
 * English text is a key into Table, and its row holds one translation for each entry in Langs, in
 * the same order, so a language's position in Langs is the column read from every row. L uses the
 * game's language: Index reads it once through FrameworkLanguage and caches it in _idx. At takes
 * the language as an argument and resolves it on every call through IndexOf. Both return the
 * English key unchanged when the language is unknown, the key has no row, or the cell is missing
 * or empty.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace GK2FasterDoors
{
    /// <summary>
    /// Language of this mod's own settings window and in-game notifications only.
    /// Picked from the game's language (FrameworkLocalization). An entry the translation doesn't
    /// cover yet falls back to English, and an unknown language shows English throughout.
    /// </summary>
    internal static class FwText
    {
        /// <summary>
        /// Language prefixes are matched against the start of the lower-cased language string, so a
        /// regional form such as "pt-br" or "zh-hans" still selects its column. Their order is the
        /// column order of every Table row, so adding or reordering a language means changing each
        /// row the same way. English has no entry because the key itself is the English text, and
        /// any column outside these ten falls back to it.
        /// </summary>
        private static readonly string[] Langs = {
            "ru", "de", "fr", "es", "pt", "pl", "tr", "ja", "zh", "ko"
        };
        /// <summary>
        /// Cache for Index, with three meanings. -2 means the game's language has not been read
        /// yet, -1 means it was read and matched no prefix (English), and 0 to 9 is a column into
        /// Table. It is written once, so a language change made after the first lookup is not seen
        /// by L.
        /// </summary>
        private static int _idx = -2;

        // The game's language setting, read through FrameworkLocalization. Any failure is a
        // fallback to English.
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string FrameworkLanguage()
        {
            // This sits in its own non-inlined method so the game framework type is resolved only
            // when this method is compiled and run. If that type or its assembly can't be loaded,
            // the exception is thrown at the call inside Index's try block instead of while Index
            // itself is compiled, and the lookup falls back to English.
            return GK2.Framework.FrameworkLocalization.CurrentLanguage;
        }

        /// <summary>
        /// Gives the column into Table for the game's language, or -1 for English. It is computed
        /// on first use and kept in _idx for the rest of the session.
        /// </summary>
        private static int Index
        {
            // This getter is the only place that reads the game's language, and L is its only
            // caller in this class.
            get
            {
                // Any value from -1 up is a finished lookup, including -1 for English, so only the
                // initial -2 falls through to the read below.
                if (_idx >= -1)
                {
                    // The cached result is returned as is, so an English or failed lookup costs
                    // nothing on later calls.
                    return _idx;
                }
                // Starts as null so that a read which throws leaves it null, and the code below
                // then treats it as English.
                string lang = null;
                // Every exception is swallowed: a failed language read must not stop the settings
                // window or notifications from getting text, and the result is English.
                try
                {
                    // A null returned by the game is handled the same way as a failure.
                    lang = FrameworkLanguage();
                }
                catch
                {
                }
                // Null becomes "en", which matches no prefix in Langs. Lower-casing lets "DE" or
                // "Ja-JP" match "de" and "ja", and ToLowerInvariant keeps that independent of the
                // machine's culture.
                lang = (lang ?? "en").ToLowerInvariant();
                // -1 is written before the search so English is recorded when nothing matches. The
                // early return above then fires next time, and the game is not asked again.
                _idx = -1;
                // A linear search in Langs order where the first matching prefix wins. For "pt-br"
                // the loop passes ru, de, fr and es and stops at i = 4.
                for (int i = 0; i < Langs.Length; i++)
                {
                    // This is a prefix test, not equality, so anything beginning with "ja" selects
                    // Japanese. Values such as "en" or "en-us" match none of the ten and leave
                    // _idx at -1.
                    if (lang.StartsWith(Langs[i]))
                    {
                        // The matched position becomes the cached column. For example, "de-de"
                        // gives 1, so L reads the second string of each row.
                        _idx = i;
                        // Stopping at the first match means an earlier entry in Langs takes
                        // precedence over a later one.
                        break;
                    }
                }
                // Returns -1 or the matched column, and either value now passes the cache check on
                // the next read.
                return _idx;
            }
        }

        // Order matches Langs: ru, de, fr, es, pt, pl, tr, ja, zh, ko.
        private static readonly Dictionary<string, string[]> Table =
            new Dictionary<string, string[]>
            {
                {
                    "Skip the game's memory clean-up on most doors and teleports. It still runs in full when due (see below).",
                    new[] {
                        "Пропускать очистку памяти игры на большинстве дверей и телепортов. Полная очистка всё равно выполняется, когда пора (см. ниже).",
                        "Das Speicher-Aufräumen des Spiels bei den meisten Türen und Teleports überspringen. Wenn es fällig ist, läuft es trotzdem vollständig (siehe unten).",
                        "Sauter le nettoyage mémoire du jeu à la plupart des portes et téléportations. Il s'exécute quand même en entier quand c'est dû (voir plus bas).",
                        "Saltar la limpieza de memoria del juego en la mayoría de puertas y teletransportes. Se hace completa igualmente cuando toca (ver abajo).",
                        "Pular a limpeza de memória do jogo na maioria das portas e teleportes. Ela ainda roda completa quando for a hora (veja abaixo).",
                        "Pomijaj czyszczenie pamięci gry przy większości drzwi i teleportów. Pełne czyszczenie i tak się wykona, gdy przyjdzie pora (patrz niżej).",
                        "Çoğu kapı ve ışınlanmada oyunun bellek temizliğini atlayın. Zamanı gelince yine tam olarak çalışır (aşağıya bakın).",
                        "ほとんどのドアやテレポートでゲームのメモリ掃除を省きます。必要なときは完全に行われます（下記参照）。",
                        "大多数门和传送时跳过游戏的内存清理。到时候仍会完整执行（见下文）。",
                        "대부분의 문과 순간이동에서 게임의 메모리 정리를 건너뜁니다. 때가 되면 여전히 전부 실행됩니다(아래 참고).",
                    }
                },
                {
                    "Full clean-up every N doors",
                    new[] {
                        "Полная очистка каждые N дверей",
                        "Volles Aufräumen alle N Türen",
                        "Nettoyage complet toutes les N portes",
                        "Limpieza completa cada N puertas",
                        "Limpeza completa a cada N portas",
                        "Pełne czyszczenie co N drzwi",
                        "Her N kapıda tam temizlik",
                        "Nドアごとに完全な掃除",
                        "每 N 扇门完整清理一次",
                        "N개 문마다 전체 정리",
                    }
                },
                {
                    "Run the full clean-up at least on every Nth door. 1 = every door, as in the unmodded game.",
                    new[] {
                        "Полная очистка хотя бы на каждой N-й двери. 1 — на каждой, как в игре без мода.",
                        "Das volle Aufräumen mindestens bei jeder N-ten Tür ausführen. 1 = bei jeder Tür, wie im Spiel ohne Mod.",
                        "Faire le nettoyage complet au moins à chaque Nième porte. 1 = à chaque porte, comme dans le jeu sans mod.",
                        "Hacer la limpieza completa al menos cada N puertas. 1 = en cada puerta, como en el juego sin mods.",
                        "Fazer a limpeza completa pelo menos a cada N portas. 1 = em toda porta, como no jogo sem mod.",
                        "Pełne czyszczenie przynajmniej przy co N-tych drzwiach. 1 = przy każdych, jak w grze bez moda.",
                        "Tam temizliği en az her N. kapıda yapın. 1 = her kapıda, modsuz oyundaki gibi.",
                        "少なくともNドアに1回、完全な掃除を行います。1なら毎回（MODなしと同じ）。",
                        "至少每第 N 扇门完整清理一次。1 = 每扇门都清理，与原版相同。",
                        "적어도 N번째 문마다 전체 정리를 합니다. 1 = 매번, 모드 없는 게임과 같음.",
                    }
                },
                {
                    "Also run the full clean-up on the next door once the game's memory has grown by this many MB since the last one.",
                    new[] {
                        "Также полная очистка на следующей двери, если память игры выросла на столько МБ с прошлой очистки.",
                        "Das volle Aufräumen auch bei der nächsten Tür ausführen, sobald der Speicher des Spiels seit dem letzten um so viele MB gewachsen ist.",
                        "Faire aussi le nettoyage complet à la porte suivante dès que la mémoire du jeu a augmenté de ce nombre de Mo depuis le dernier.",
                        "Hacer también la limpieza completa en la siguiente puerta cuando la memoria del juego haya crecido estos MB desde la última.",
                        "Fazer também a limpeza completa na próxima porta quando a memória do jogo tiver crescido estes MB desde a última.",
                        "Pełne czyszczenie także przy następnych drzwiach, gdy pamięć gry urośnie o tyle MB od ostatniego.",
                        "Oyunun belleği son temizlikten beri bu kadar MB büyüdüğünde bir sonraki kapıda da tam temizlik yapın.",
                        "前回からゲームのメモリがこのMB分増えたら、次のドアでも完全な掃除を行います。",
                        "自上次清理后游戏内存增长这么多 MB 时，下一扇门也完整清理。",
                        "지난 정리 이후 게임 메모리가 이만큼(MB) 늘면 다음 문에서도 전체 정리를 합니다.",
                    }
                },
                {
                    "Faster transitions",
                    new[] {
                        "Быстрые переходы",
                        "Schnellere Übergänge",
                        "Transitions plus rapides",
                        "Transiciones más rápidas",
                        "Transições mais rápidas",
                        "Szybsze przejścia",
                        "Daha hızlı geçişler",
                        "速い暗転",
                        "更快的过渡",
                        "빠른 전환",
                    }
                },
                {
                    "Shorter fades and pause for doors you walk through and for map travel. Cutscenes, fights and quest scripts keep the game's timing.",
                    new[] {
                        "Короче затемнение и пауза для дверей, в которые вы входите, и для перемещения по карте. Катсцены, бои и сценарии заданий идут с таймингом игры.",
                        "Kürzere Überblendungen und Pause für Türen, durch die du gehst, und für Kartenreisen. Zwischensequenzen, Kämpfe und Quest-Skripte behalten das Timing des Spiels.",
                        "Fondus et pause plus courts pour les portes que vous franchissez et les voyages sur la carte. Cinématiques, combats et scripts de quête gardent le rythme du jeu.",
                        "Fundidos y pausa más cortos en las puertas que cruzas y en los viajes por el mapa. Cinemáticas, combates y guiones de misiones mantienen el ritmo del juego.",
                        "Escurecimentos e pausa mais curtos para as portas que você atravessa e para viagens pelo mapa. Cenas, lutas e roteiros de missões mantêm o tempo do jogo.",
                        "Krótsze ściemnianie i pauza dla drzwi, przez które przechodzisz, i podróży po mapie. Przerywniki, walki i skrypty misji zachowują tempo gry.",
                        "İçinden geçtiğiniz kapılar ve harita yolculuğu için daha kısa kararma ve bekleme. Ara sahneler, dövüşler ve görev betikleri oyunun zamanlamasını korur.",
                        "通るドアとマップ移動の暗転と待ちを短くします。カットシーン・戦闘・クエストの演出はゲームのままです。",
                        "缩短你走过的门和地图旅行的淡入淡出与停顿。过场、战斗和任务脚本保持游戏原有节奏。",
                        "지나가는 문과 지도 이동의 페이드와 멈춤을 줄입니다. 컷신, 전투, 퀘스트 스크립트는 게임의 타이밍을 그대로 따릅니다.",
                    }
                },
                {
                    "Fade length",
                    new[] {
                        "Длина затемнения",
                        "Überblendungsdauer",
                        "Durée du fondu",
                        "Duración del fundido",
                        "Duração do escurecimento",
                        "Długość ściemniania",
                        "Kararma süresi",
                        "暗転の長さ",
                        "淡入淡出时长",
                        "페이드 길이",
                    }
                },
                {
                    "Black pause",
                    new[] {
                        "Пауза в темноте",
                        "Schwarzpause",
                        "Pause au noir",
                        "Pausa en negro",
                        "Pausa no escuro",
                        "Pauza w ciemności",
                        "Karanlıkta bekleme",
                        "暗転中の待ち",
                        "黑屏停顿",
                        "검은 화면 대기",
                    }
                },
                {
                    "Seconds the screen stays black before the move (the game: 0.3).",
                    new[] {
                        "Сколько секунд экран остаётся чёрным перед перемещением (в игре: 0,3).",
                        "Sekunden, die der Bildschirm vor dem Wechsel schwarz bleibt (das Spiel: 0,3).",
                        "Secondes pendant lesquelles l'écran reste noir avant le déplacement (le jeu : 0,3).",
                        "Segundos que la pantalla queda en negro antes del cambio (el juego: 0,3).",
                        "Segundos em que a tela fica preta antes da mudança (o jogo: 0,3).",
                        "Ile sekund ekran pozostaje czarny przed przejściem (gra: 0,3).",
                        "Geçişten önce ekranın siyah kaldığı saniye (oyun: 0,3).",
                        "移動前に画面が暗いままの秒数（ゲーム：0.3）。",
                        "移动前保持黑屏的秒数（游戏：0.3）。",
                        "이동 전에 화면이 검게 유지되는 초(게임: 0.3).",
                    }
                },
                {
                    "Detailed log",
                    new[] {
                        "Подробный лог",
                        "Ausführliches Protokoll",
                        "Journal détaillé",
                        "Registro detallado",
                        "Log detalhado",
                        "Szczegółowy log",
                        "Ayrıntılı günlük",
                        "詳細ログ",
                        "详细日志",
                        "자세한 로그",
                    }
                },
                {
                    "Log every door's decision and what the full clean-up removed.",
                    new[] {
                        "Писать в лог решение по каждой двери и что убрала полная очистка.",
                        "Die Entscheidung jeder Tür und was das volle Aufräumen entfernt hat protokollieren.",
                        "Consigner la décision de chaque porte et ce que le nettoyage complet a retiré.",
                        "Registrar la decisión de cada puerta y lo que quitó la limpieza completa.",
                        "Registrar a decisão de cada porta e o que a limpeza completa removeu.",
                        "Zapisuj w logu decyzję przy każdych drzwiach i co usunęło pełne czyszczenie.",
                        "Her kapının kararını ve tam temizliğin neyi kaldırdığını günlüğe yazın.",
                        "各ドアの判断と、完全な掃除で消えたものをログに書きます。",
                        "记录每扇门的决定以及完整清理移除了什么。",
                        "문마다의 결정과 전체 정리가 지운 것을 로그에 남깁니다.",
                    }
                },
                {
                    "Skip the game's memory clean-up at doors",
                    new[] {
                        "Пропускать очистку памяти игры на дверях",
                        "Speicherbereinigung des Spiels an Türen auslassen",
                        "Sauter le nettoyage de la mémoire du jeu aux portes",
                        "Omitir la limpieza de memoria del juego en las puertas",
                        "Pular a limpeza de memória do jogo nas portas",
                        "Pomijaj czyszczenie pamięci gry przy drzwiach",
                        "Kapılarda oyunun bellek temizliğini atlayın",
                        "ドアでのゲームのメモリ掃除を省く",
                        "过门时跳过游戏的内存清理",
                        "문에서 게임의 메모리 정리 건너뛰기",
                    }
                },
                {
                    "Full clean-up after memory grows (MB)",
                    new[] {
                        "Полная очистка, когда память выросла (МБ)",
                        "Volle Bereinigung nach Speicherzuwachs (MB)",
                        "Nettoyage complet après hausse de la mémoire (Mo)",
                        "Limpieza completa tras crecer la memoria (MB)",
                        "Limpeza completa quando a memória crescer (MB)",
                        "Pełne czyszczenie po wzroście pamięci (MB)",
                        "Bellek büyüyünce tam temizlik (MB)",
                        "メモリ増加後に完全な掃除（MB）",
                        "内存增长后完整清理（MB）",
                        "메모리 증가 후 전체 정리(MB)",
                    }
                },
                {
                    "Switch the mod off / on (to compare)",
                    new[] {
                        "Выключить / включить мод (для сравнения)",
                        "Mod aus / an (zum Vergleich)",
                        "Couper / remettre le mod (pour comparer)",
                        "Apagar / encender el mod (para comparar)",
                        "Desligar / ligar o mod (para comparar)",
                        "Wyłącz / włącz mod (do porównania)",
                        "Modu kapatın / açın (karşılaştırmak için)",
                        "Modのオフ / オン（比較用）",
                        "关闭 / 开启模组（用于对比）",
                        "모드 끄기 / 켜기(비교용)",
                    }
                },
                {
                    "For comparing doors with the unmodded game: switches the whole mod off and on while playing. Not set by default; not saved, on again after a restart.",
                    new[] {
                        "Чтобы сравнить двери с игрой без мода: выключает и включает весь мод прямо в игре. По умолчанию не задана; не сохраняется, после перезапуска мод снова включён.",
                        "Zum Vergleich der Türen mit dem Spiel ohne Mod: schaltet die ganze Mod im Spiel aus und an. Standardmäßig nicht belegt; nicht gespeichert, nach einem Neustart wieder an.",
                        "Pour comparer les portes avec le jeu sans mod : coupe et remet tout le mod en jeu. Aucune touche par défaut ; non enregistré, actif à nouveau après un redémarrage.",
                        "Para comparar las puertas con el juego sin mod: apaga y enciende todo el mod mientras juegas. Sin tecla por defecto; no se guarda, vuelve a estar activo al reiniciar.",
                        "Para comparar as portas com o jogo sem mod: desliga e liga o mod inteiro durante o jogo. Sem tecla padrão; não é salvo, volta a ligar ao reiniciar.",
                        "Do porównania drzwi z grą bez moda: wyłącza i włącza cały mod podczas gry. Domyślnie bez klawisza; nie zapisuje się, po restarcie mod znów działa.",
                        "Kapıları modsuz oyunla karşılaştırmak için: oynarken tüm modu kapatıp açar. Varsayılan tuş yok; kaydedilmez, yeniden başlatınca yine açık.",
                        "ドアを素のゲームと比べるため、プレイ中にmod全体をオフ・オンする。初期設定ではキーなし。保存されず、再起動すると再びオン。",
                        "用于与无模组的游戏对比门：游戏中开关整个模组。默认不绑定；不会保存，重启后重新开启。",
                        "문을 모드 없는 게임과 비교하기 위해: 플레이 중 모드 전체를 끄고 켬. 기본 키 없음, 저장되지 않으며 재시작하면 다시 켜짐.",
                    }
                },
                {
                    "Faster doors: no black screen inside an area, quicker fades elsewhere, the memory clean-up where the screen is black anyway, and an instant pause menu.",
                    new[] {
                        "Быстрые двери: без чёрного экрана внутри локации, короче затемнения в остальных местах, очистка памяти там, где экран и так чёрный, и мгновенное меню паузы.",
                        "Schnellere Türen: kein schwarzer Bildschirm innerhalb eines Gebiets, kürzere Blenden anderswo, Speicherbereinigung dort, wo der Bildschirm ohnehin schwarz ist, und ein sofortiges Pausenmenü.",
                        "Portes plus rapides : pas d'écran noir dans une même zone, fondus plus courts ailleurs, nettoyage de la mémoire là où l'écran est noir de toute façon, et un menu pause instantané.",
                        "Puertas más rápidas: sin pantalla negra dentro de una zona, fundidos más cortos en otros sitios, limpieza de memoria donde la pantalla ya está negra y un menú de pausa instantáneo.",
                        "Portas mais rápidas: sem tela preta dentro de uma área, transições mais curtas em outros lugares, limpeza de memória onde a tela já está preta e um menu de pausa instantâneo.",
                        "Szybsze drzwi: bez czarnego ekranu w obrębie obszaru, krótsze ściemnienia gdzie indziej, czyszczenie pamięci tam, gdzie ekran i tak jest czarny, oraz natychmiastowe menu pauzy.",
                        "Daha hızlı kapılar: bir alan içinde siyah ekran yok, başka yerlerde daha kısa kararmalar, bellek temizliği zaten siyah olan ekranda ve anında açılan duraklatma menüsü.",
                        "ドアが速くなる：同じエリア内では暗転なし、それ以外は短い暗転、メモリの掃除はもともと暗い画面で行い、ポーズメニューも即座に開く。",
                        "更快的门：同一区域内没有黑屏，其他地方黑屏更短，内存清理放在本就黑屏的时候，暂停菜单立即打开。",
                        "더 빠른 문: 같은 지역 안에서는 검은 화면 없음, 다른 곳은 짧은 암전, 메모리 정리는 어차피 검은 화면일 때, 일시 정지 메뉴는 즉시 열림.",
                    }
                },
                {
                    "No black screen inside an area",
                    new[] {
                        "Без чёрного экрана внутри локации",
                        "Kein schwarzer Bildschirm innerhalb eines Gebiets",
                        "Pas d'écran noir dans une même zone",
                        "Sin pantalla negra dentro de una zona",
                        "Sem tela preta dentro de uma área",
                        "Bez czarnego ekranu w obrębie obszaru",
                        "Bir alan içinde siyah ekran yok",
                        "同じエリア内では暗転なし",
                        "同一区域内没有黑屏",
                        "같은 지역 안에서는 검은 화면 없음",
                    }
                },
                {
                    "Doors you walk through and map travel inside the same area skip the black screen: you are on the other side in the next frame.",
                    new[] {
                        "Двери, через которые вы проходите, и перемещение по карте внутри одной локации обходятся без чёрного экрана: в следующем кадре вы уже на той стороне.",
                        "Türen, durch die du gehst, und Kartenreisen innerhalb desselben Gebiets überspringen den schwarzen Bildschirm: im nächsten Bild bist du auf der anderen Seite.",
                        "Les portes que vous franchissez et les voyages sur la carte dans une même zone sautent l'écran noir : vous êtes de l'autre côté à l'image suivante.",
                        "Las puertas que cruzas y los viajes por el mapa dentro de la misma zona se saltan la pantalla negra: en el siguiente fotograma ya estás al otro lado.",
                        "Portas que você atravessa e viagens pelo mapa dentro da mesma área pulam a tela preta: no quadro seguinte você já está do outro lado.",
                        "Drzwi, przez które przechodzisz, i podróże po mapie w tym samym obszarze pomijają czarny ekran: w następnej klatce jesteś po drugiej stronie.",
                        "Aynı alan içinde geçtiğiniz kapılar ve harita yolculukları siyah ekranı atlar: bir sonraki karede öbür taraftasınız.",
                        "同じエリア内で通るドアと地図での移動は暗転を飛ばし、次のフレームにはもう向こう側にいる。",
                        "同一区域内你穿过的门和地图旅行跳过黑屏：下一帧你就在另一边。",
                        "같은 지역 안에서 지나가는 문과 지도 이동은 검은 화면을 건너뛰어 다음 프레임에 바로 건너편에 있음.",
                    }
                },
                {
                    "Seconds of the fade to black and of the fade back, each, where a door still fades (the game: 0.3).",
                    new[] {
                        "Секунды затемнения и обратного появления, каждое, там, где дверь ещё затемняет экран (в игре: 0.3).",
                        "Sekunden der Abblende und der Aufblende, jeweils, wo eine Tür noch abblendet (das Spiel: 0.3).",
                        "Secondes du fondu au noir et du retour, chacun, là où une porte fond encore au noir (le jeu : 0.3).",
                        "Segundos del fundido a negro y de la vuelta, cada uno, donde una puerta aún funde a negro (el juego: 0.3).",
                        "Segundos do escurecimento e do retorno, cada um, onde uma porta ainda escurece (o jogo: 0.3).",
                        "Sekundy ściemnienia i rozjaśnienia, każde, tam gdzie drzwi wciąż ściemniają ekran (gra: 0.3).",
                        "Bir kapının hâlâ kararttığı yerlerde, kararma ve geri açılma saniyesi, her biri (oyun: 0.3).",
                        "ドアがまだ暗転する場所での暗転と明転の秒数、それぞれ（ゲーム: 0.3）。",
                        "仍会黑屏的门，淡出和淡入各自的秒数（游戏：0.3）。",
                        "문이 여전히 암전되는 곳에서 암전과 복귀 각각의 초(게임: 0.3).",
                    }
                },
                {
                    "Clean up while you sleep",
                    new[] {
                        "Очищать память во сне",
                        "Beim Schlafen aufräumen",
                        "Nettoyer pendant le sommeil",
                        "Limpiar mientras duermes",
                        "Limpar enquanto você dorme",
                        "Czyść pamięć podczas snu",
                        "Uyurken temizleyin",
                        "眠っている間に掃除",
                        "睡觉时清理",
                        "자는 동안 정리",
                    }
                },
                {
                    "Run the game's memory clean-up while you sleep, behind the black screen, so memory doesn't keep growing over a long session.",
                    new[] {
                        "Запускать очистку памяти игры, пока вы спите, за чёрным экраном, чтобы память не росла за долгую игру.",
                        "Die Speicherbereinigung des Spiels läuft, während du schläfst, hinter dem schwarzen Bildschirm, damit der Speicher in langen Sitzungen nicht immer weiter wächst.",
                        "Lance le nettoyage de la mémoire du jeu pendant votre sommeil, derrière l'écran noir, pour que la mémoire ne grossisse pas au fil d'une longue session.",
                        "Ejecuta la limpieza de memoria del juego mientras duermes, tras la pantalla negra, para que la memoria no siga creciendo en una sesión larga.",
                        "Executa a limpeza de memória do jogo enquanto você dorme, atrás da tela preta, para a memória não crescer numa sessão longa.",
                        "Uruchamia czyszczenie pamięci gry podczas snu, za czarnym ekranem, żeby pamięć nie rosła w długiej sesji.",
                        "Oyunun bellek temizliğini siz uyurken siyah ekranın arkasında çalıştırır; böylece uzun oturumda bellek büyümeye devam etmez.",
                        "眠っている間、暗い画面の裏でゲームのメモリ掃除を行い、長時間のプレイでメモリが増え続けないようにする。",
                        "在你睡觉时于黑屏后运行游戏的内存清理，避免长时间游玩时内存不断增长。",
                        "자는 동안 검은 화면 뒤에서 게임의 메모리 정리를 실행해 오래 플레이해도 메모리가 계속 늘지 않게 함.",
                    }
                },
                {
                    "Clean up at a door when RAM runs low",
                    new[] {
                        "Очистка на двери, когда мало памяти",
                        "Bei knappem RAM an einer Tür aufräumen",
                        "Nettoyer à une porte quand la RAM manque",
                        "Limpiar en una puerta si falta RAM",
                        "Limpar numa porta quando faltar RAM",
                        "Czyść przy drzwiach, gdy brakuje RAM",
                        "RAM azalınca bir kapıda temizleyin",
                        "RAMが足りないときはドアで掃除",
                        "内存不足时在门口清理",
                        "RAM이 부족하면 문에서 정리",
                    }
                },
                {
                    "If memory has grown a lot and your PC is running short of RAM, the next door goes through black once and cleans up there.",
                    new[] {
                        "Если память сильно выросла и компьютеру не хватает RAM, следующая дверь один раз проходит через чёрный экран и очищает память там.",
                        "Ist der Speicher stark gewachsen und wird der RAM knapp, geht die nächste Tür einmal durch Schwarz und räumt dort auf.",
                        "Si la mémoire a beaucoup grossi et que votre PC manque de RAM, la porte suivante passe une fois par le noir et nettoie à ce moment-là.",
                        "Si la memoria ha crecido mucho y a tu PC le falta RAM, la siguiente puerta pasa una vez por negro y limpia allí.",
                        "Se a memória cresceu muito e falta RAM no PC, a próxima porta passa uma vez pelo preto e limpa ali.",
                        "Jeśli pamięć mocno urosła, a komputerowi brakuje RAM, następne drzwi raz przejdą przez czarny ekran i tam wyczyszczą pamięć.",
                        "Bellek çok büyüdüyse ve bilgisayarınızda RAM azaldıysa, sonraki kapı bir kez siyah ekrandan geçer ve orada temizler.",
                        "メモリが大きく増え、PCのRAMが足りなくなったら、次のドアで一度だけ暗転して掃除する。",
                        "如果内存增长很多且电脑内存不足，下一道门会黑屏一次并在那时清理。",
                        "메모리가 많이 늘고 PC의 RAM이 부족하면 다음 문에서 한 번 검은 화면을 거쳐 정리함.",
                    }
                },
                {
                    "Instant pause menu",
                    new[] {
                        "Мгновенное меню паузы",
                        "Sofortiges Pausenmenü",
                        "Menu pause instantané",
                        "Menú de pausa instantáneo",
                        "Menu de pausa instantâneo",
                        "Natychmiastowe menu pauzy",
                        "Anında duraklatma menüsü",
                        "ポーズメニューを即座に開く",
                        "即时暂停菜单",
                        "즉시 일시 정지 메뉴",
                    }
                },
                {
                    "Esc opens the pause menu at once. The game first encodes a screenshot for its bug-report button; here that happens in the background.",
                    new[] {
                        "Esc сразу открывает меню паузы. Игра сначала кодирует скриншот для кнопки отчёта об ошибке; здесь это делается в фоне.",
                        "Esc öffnet das Pausenmenü sofort. Das Spiel kodiert vorher einen Screenshot für seinen Fehlerbericht-Knopf; hier geschieht das im Hintergrund.",
                        "Échap ouvre le menu pause tout de suite. Le jeu encode d'abord une capture pour son bouton de rapport de bug ; ici cela se fait en arrière-plan.",
                        "Esc abre el menú de pausa al instante. El juego primero codifica una captura para su botón de informe de errores; aquí se hace en segundo plano.",
                        "Esc abre o menu de pausa na hora. O jogo primeiro codifica uma captura para o botão de relatar bug; aqui isso é feito em segundo plano.",
                        "Esc od razu otwiera menu pauzy. Gra najpierw koduje zrzut ekranu dla przycisku zgłaszania błędów; tutaj dzieje się to w tle.",
                        "Esc duraklatma menüsünü hemen açar. Oyun önce hata bildirme düğmesi için bir ekran görüntüsü kodlar; burada bu arka planda olur.",
                        "Escでポーズメニューがすぐ開く。ゲームは先に不具合報告ボタン用のスクリーンショットを変換するが、ここではそれを裏で行う。",
                        "Esc 立即打开暂停菜单。游戏会先为错误报告按钮编码截图；这里改为在后台进行。",
                        "Esc로 일시 정지 메뉴가 바로 열림. 게임은 먼저 버그 신고 버튼용 스크린샷을 인코딩하는데, 여기서는 이를 백그라운드에서 함.",
                    }
                },
                {
                    "Walk into a door to use it",
                    new[] {
                        "Входить в дверь без E",
                        "Türen durch Hineinlaufen benutzen",
                        "Entrer dans une porte sans E",
                        "Entrar por una puerta sin E",
                        "Entrar numa porta sem E",
                        "Wchodzić w drzwi bez E",
                        "Kapıya yürüyerek girin",
                        "Eなしでドアに歩いて入る",
                        "走进门即可使用",
                        "E 없이 문으로 걸어 들어가기",
                    }
                },
                {
                    "Walking into a door uses it, without pressing E. Only doors you could use with E right now; never a door with a cutscene or a quest waiting on it, and never while you carry a body or a zombie. After you arrive you can't walk straight back for a moment.",
                    new[] {
                        "Если войти в дверь, она сработает без нажатия E. Только двери, которыми можно воспользоваться по E прямо сейчас; никогда двери, где ждёт сцена или квест, и никогда с телом или зомби на плечах. После прихода на миг нельзя сразу пройти обратно.",
                        "Wer in eine Tür hineinläuft, benutzt sie, ohne E zu drücken. Nur Türen, die du gerade mit E benutzen könntest; nie eine Tür mit wartender Zwischensequenz oder Quest und nie mit einem Körper oder Zombie auf den Schultern. Nach der Ankunft geht es einen Moment nicht gleich zurück.",
                        "Entrer dans une porte l'utilise, sans appuyer sur E. Seulement les portes que vous pourriez utiliser avec E à l'instant ; jamais une porte avec une cinématique ou une quête en attente, ni en portant un corps ou un zombie. Après l'arrivée, impossible de repasser aussitôt.",
                        "Entrar en una puerta la usa, sin pulsar E. Solo puertas que podrías usar con E ahora mismo; nunca una puerta con una cinemática o misión pendiente, ni cargando un cuerpo o un zombi. Tras llegar no puedes volver de inmediato.",
                        "Entrar numa porta a usa, sem apertar E. Só portas que você poderia usar com E agora; nunca uma porta com cutscene ou missão pendente, nem carregando um corpo ou zumbi. Ao chegar, não dá para voltar logo em seguida.",
                        "Wejście w drzwi używa ich bez naciskania E. Tylko drzwi, których mógłbyś teraz użyć klawiszem E; nigdy drzwi z oczekującą sceną lub misją ani z ciałem lub zombie na barkach. Po przybyciu przez chwilę nie wrócisz od razu.",
                        "Kapıya yürümek, E'ye basmadan onu kullanır. Yalnızca şu an E ile kullanabileceğiniz kapılar; bekleyen ara sahnesi veya görevi olan kapılar ve sırtınızda ceset ya da zombi varken asla. Vardıktan sonra bir an hemen geri dönemezsiniz.",
                        "ドアに歩いて入ると、Eを押さずに使われます。今Eで使えるドアだけで、イベントやクエストが待つドアや、死体やゾンビを担いでいる間は対象外です。到着後しばらくはすぐ戻れません。",
                        "走进门就会使用它，无需按 E。只对此刻能用 E 开的门生效；有过场或任务等待的门、以及背着尸体或僵尸时绝不触发。到达后短时间内不会立刻原路返回。",
                        "문으로 걸어 들어가면 E를 누르지 않아도 문이 사용됩니다. 지금 E로 쓸 수 있는 문만 해당하며, 컷신이나 퀘스트가 걸린 문과 시체나 좀비를 짊어진 동안에는 쓰이지 않습니다. 도착 직후에는 잠시 바로 돌아갈 수 없습니다.",
                    }
                },
            };

        // The text in the given language, or the English text when no translation exists.
        public static string At(string en, string lang)
        {
            // Resolves the passed language on every call, without reading or changing the cached
            // Index. The result therefore follows the argument, not the game's setting.
            int i = IndexOf(lang);
            // Filled by TryGetValue below, and read only after that call has returned true.
            string[] row;
            // Each condition leads to the English text: an unknown language (-1), a null key, a
            // text with no row in Table, a row too short for the column, or an empty cell. The
            // null test must come before TryGetValue, because a Dictionary throws on a null key.
            // The length test must come before row[i] so a short row can't throw
            // IndexOutOfRangeException.
            if (i < 0 || en == null || !Table.TryGetValue(en, out row)
                || i >= row.Length || string.IsNullOrEmpty(row[i]))
            {
                // The English key itself is the fallback. A null key therefore returns null, and
                // an untranslated text is shown exactly as written.
                return en;
            }
            // Example: At("Detailed log", "FR-fr") lower-cases to "fr-fr", finds column 2, and
            // returns "Journal détaillé".
            return row[i];
        }

        /// <summary>
        /// Maps a language string to its column with the same prefix rule Index uses, but without
        /// caching and without asking the game.
        /// </summary>
        private static int IndexOf(string lang)
        {
            // Null counts as English, and lower-casing makes the match ignore case, so "KO" and
            // "ko-KR" are treated alike.
            lang = (lang ?? "en").ToLowerInvariant();
            // The first matching prefix in Langs order decides the column.
            for (int i = 0; i < Langs.Length; i++)
            {
                // A prefix test on the lower-cased string, so "zh-tw" and "zh-cn" both map to the
                // single zh column, 8.
                if (lang.StartsWith(Langs[i]))
                {
                    // For "ko-KR" this returns 9, the last column of every row.
                    return i;
                }
            }
            // No prefix matched, so the caller shows the English text.
            return -1;
        }

        /// <summary>
        /// Translates a text into the game's language. Once Index has been read, later calls never
        /// touch the game framework again.
        /// </summary>
        public static string L(string en)
        {
            // On the first call, reading Index triggers the framework lookup; after that it only
            // reads the cached value.
            int i = Index;
            // Receives the translations for en, and is valid only when TryGetValue returns true.
            string[] row;
            // The fallbacks match At's, in the same order. An unknown language, a null key, no
            // row, a short row or an empty cell all lead to the English text, and the null check
            // again guards TryGetValue.
            if (i < 0 || en == null || !Table.TryGetValue(en, out row)
                || i >= row.Length || string.IsNullOrEmpty(row[i]))
            {
                // Example: with the game in English, Index is -1, so L("Instant pause menu")
                // returns that same string.
                return en;
            }
            // Example: with the game in Japanese, Index is 7, so L("Fade length") returns the
            // eighth string of that row, "暗転の長さ".
            return row[i];
        }
    }
}
