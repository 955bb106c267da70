/*
 * Collects a product key and, unless hidden, a registration profile: email, name, country, state
 * or province, address, city and postal code. It hands both to App.mvEngine.SubmitProductKey. The
 * constructor loads four multilingual region tables, picks a language column from the resource
 * culture with MapLangIndex, and fills the country list; picking a country then refills the state
 * list from the matching table. The caller sets HideRegistration, HideEnterKeyBox and optionally
 * SetProductKey before the dialog loads, because the Loaded handler reads the flags only once. On
 * OK the entries are checked, joined into an ampersand-separated profile string and submitted, and
 * Successful reports the engine's answer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media.Effects;
using Toolbox;

namespace telviVel
{
    public partial class MVEnterProductKeySony : Dialog
    {
        /// <summary>
        /// Key that is submitted on OK. SetProductKey sets it, and when the key box is visible the
        /// box text overwrites it at submit time; an empty value is rejected by both submit paths.
        /// </summary>
        string _productKey;
        /// <summary>
        /// When true, Loaded collapses the key box and every registration field, and btnOk_Click
        /// skips ConsolidateEntries, so the engine receives only the key and an empty profile
        /// string.
        /// </summary>
        bool _hideRegistration;
        /// <summary>
        /// When true, Loaded collapses only the key label, box and error mark, so the key has to
        /// come from SetProductKey while the registration fields stay visible.
        /// </summary>
        bool _hideEnterKeyBox;
        /// <summary>
        /// Written only by btnOk_Click from the engine's result; it stays false when the user
        /// cancels or never gets past validation.
        /// </summary>
        bool _isSuccessful;
        /// <summary>
        /// Each value doubles as a column index into the region tables, so the order must match
        /// their columns: 0 code, 1 English, 2 Spanish, 3 French, 4 German, 5 Japanese. For example
        /// DEU casts to 4, which on the Austria row picks "Österreich"; reordering these members
        /// would show the wrong language.
        /// </summary>
        enum LANGIDX : int
        {
            ISO = 0,
            ENU,
            ESP,
            FRE,
            DEU,
            JAP
        }
        /// <summary>
        /// Column used for display names; the constructor replaces this default with the result of
        /// MapLangIndex, which returns ENU, ESP, FRE, DEU or JAP.
        /// </summary>
        LANGIDX _idxLang = LANGIDX.ENU;
        /// <summary>
        /// Rows are regions, and columns follow LANGIDX. The English column is empty in every row,
        /// which is why LoadCountryCombo takes English country names from the system regions
        /// instead of from this table.
        /// </summary>
        string[,] arrCountries;
        /// <summary>
        /// US states, followed by fields for Australian states and Canadian provinces. They share
        /// the column layout of arrCountries, and their English column is filled; GetStateArray
        /// selects one of them by country code.
        /// </summary>
        string[,] arrStatesUS;
        string[,] arrStatesAUS;
        string[,] arrStatesCND;
        /// <summary>
        /// Read by the caller after the dialog closes to learn whether the engine accepted the key.
        /// </summary>
        public bool Successful
        {
            get { return _isSuccessful; }
        }
        /// <summary>
        /// Must be set before the Loaded event to collapse the fields. A change made later still
        /// switches which path btnOk_Click takes, but the controls stay as Loaded left them.
        /// </summary>
        public bool HideRegistration
        {
            get { return _hideRegistration; }
            set { _hideRegistration = value; }
        }
        /// <summary>
        /// Read only by the Loaded handler, so it has effect only when set before the dialog loads.
        /// </summary>
        public bool HideEnterKeyBox
        {
            get { return _hideEnterKeyBox; }
            set { _hideEnterKeyBox = value; }
        }

        /// <summary>
        /// The tables are assigned before InitializeComponent, and the combo is filled after it,
        /// because LoadCountryCombo writes into cmbCountry, which exists only once the XAML has
        /// been loaded. LoadCountryCombo also branches on _idxLang, so the language must be mapped
        /// first.
        /// </summary>
        public MVEnterProductKeySony()
        {
            // Empty means no key yet. ConsolidateEntries and the hidden-registration branch of
            // btnOk_Click both treat "" as missing and stop with the empty-key message.
            _productKey = "";
            ////////////////////////////////////////////////////////////////////
            // ISO 3166 Country list
            //
            string[,] arrC = 
            {
                //0:ISO    1:ENU  2:ESP               3:FRE                           4:DEU                   5:JAP
                {"AL", "", "Albania",                       "Albanie",                  "Albanien",             "アルバニア"},
                {"DZ", "", "Argelia",                       "Algérie",                  "Algerien",             "アルジェリア"},
                {"AS", "", "Samoa Americana",               "Samoa Américaines",        "Amerikanisch-Samoa",   "米領サモア"},
                {"AD", "", "Andorra",                       "Andorre",                  "Andorra",              "アンドラ"},
                {"AO", "", "Angola",                        "Angola",                   "Angola",               "アンゴラ"},
                {"AI", "", "Anguila",                       "Anguilla",                 "Anguilla",             "アンギラ"},
                {"AQ", "", "Antártida",                     "Antarctique",              "Antarktis",            "南極"},
                {"AG", "", "Antigua y Barbuda",             "Antigua-et-Barbuda",       "Antigua und Barbuda",  "アンティグア・バーブーダ"},
                {"AR", "", "Argentina",                     "Argentine",                "Argentinien",          "アルゼンチン"},
                {"AM", "", "Armenia",                       "Arménie",                  "Armenien",             "アルメニア"},
                {"AW", "", "Aruba",                         "Aruba",                    "Aruba",                "アルバ"},
                {"AU", "", "Australia",                     "Australie",                "Australien",           "オーストラリア"},
                {"AT", "", "Austria",                       "Autriche",                 "Österreich",           "オーストリア"},
                {"AZ", "", "Azerbaiyán",                    "Azerbaïdjan",              "Azerbaidjan",          "アゼルバイジャン"},
                {"BS", "", "Bahamas",                       "Bahamas",                  "Bahamas",              "バハマ"},
                {"BH", "", "Bahráin",                       "Bahreïn",                  "Bahrain",              "バーレーン"},
                {"BD", "", "Bangladesh",                    "Bangladesh",               "Bangladesh",           "バングラデシュ"},
                {"BB", "", "Barbados",                      "Barbade",                  "Barbados",             "バルバドス"},
                {"BE", "", "Bélgica",                       "Belgique",                 "Belgien",              "ベルギー"},
                {"BZ", "", "Belice",                        "Belize",                   "Belize",               "ベリーズ"},
                {"BJ", "", "Benín",                         "Bénin",                    "Benin",                "ベナン"},
                {"BM", "", "Bermuda",                       "Bermudes",                 "Bermuda",              "バミューダ諸島"},
                {"BT", "", "Bután",                         "Bhoutan",                  "Bhutan",               "ブータン"},
                {"BO", "", "Bolivia",                       "Bolivie",                  "Bolivien",             "ボリビア"},
                {"BA", "", "Bosnia y Hercegovina",          "Bosnie-Herzégovine",       "Bosnien-Herzegowina",  "ボスニア・ヘルツェゴビナ"},
                {"BW", "", "Botsuana",                      "Botswana",                 "Botswana",             "ボツワナ"},
                {"BV", "", "Isla Bouvet",                   "Île Bouvet",               "Bouvet-Insel",         "ブーベ島"},
                {"BR", "", "Brasil",                        "Brésil",                   "Brasilien",            "ブラジル"},
                {"IO", "", "Territorio Británico del Océano Índico", "Territoire britannique de l'océan Indien", "Britisches Territorium im Indischen Ozean", "英領インド洋地域"},
                {"BN", "", "Brunéi Darussalam",             "Brunei Darussalam",        "Brunei Darussalam",    "ブルネイ・ダルサラーム国"},
                {"BG", "", "Bulgaria",                      "Bulgarie",                 "Bulgarien",            "ブルガリア"},
                {"BF", "", "Burkina Faso",                  "Burkina Faso",             "Burkina Faso",         "ブルキナファソ"},
                {"BI", "", "Burundi",                       "Burundi",                  "Burundi",              "ブルンジ"},
                {"KH", "", "Camboya",                       "Cambodge",                 "Kambodscha",           "カンボジア"},
                {"CM", "", "Camerún",                       "Cameroun",                 "Kamerun",              "カメルーン"},
                {"CA", "", "Canadá",                        "Canada",                   "Kanada",               "カナダ"},
                {"CV", "", "Cabo Verde",                    "Cap-Vert",                 "Kap Verde",            "カーボベルデ"},
                {"KY", "", "Islas Caimán",                  "Îles Caïmans",             "Cayman-Inseln",        "ケイマン諸島"},
                {"CF", "", "República Centroafricana",      "République centrafricaine", "Zentralafrikanische Republik", "中央アフリカ共和国"},
                {"TD", "", "Chad",                          "Tchad",                    "Tschad",               "チャド"},
                {"CL", "", "Chile",                         "Chili",                    "Chile",                "チリ"},
                {"CN", "", "China",                         "Chine",                    "China",                "中華人民共和国"},
                {"CX", "", "Isla Christmas",                "Île Christmas",            "Weihnachtsinsel",      "クリスマス島"},
                {"CC", "", "Islas Cocos",                   "Îles Cocos",               "Kokosinsel (Keeling)", "ココス諸島"},
                {"CO", "", "Colombia",                      "Colombie",                 "Kolumbien",            "コロンビア"},
                {"KM", "", "Comoras",                       "Comores",                  "Komoren",              "コモロ"},
                {"CG", "", "Congo",                         "Congo",                    "Kongo",                "コンゴ"},
                {"CK", "", "Islas Cook",                    "Îles Cook",                "Cook-Inseln",          "クック諸島"},
                {"CR", "", "Costa Rica",                    "Costa Rica",               "Costa Rica",           "コスタリカ"},
                {"HR", "", "Croacia",                       "Croatie",                  "Kroatien",             "クロアチア"},
                {"CY", "", "Chipre",                        "Chypre",                   "Zypern",               "キプロス"},
                {"CZ", "", "República Checa",               "République tchèque",       "Tschechische Republik", "チェコ共和国"},
                {"DK", "", "Dinamarca",                     "Danemark",                 "Dänemark",             "デンマーク"},
                {"DJ", "", "Yibuti",                        "Djibouti",                 "Djibouti",             "ジブチ"},
                {"DM", "", "Dominica",                      "Dominique",                "Dominica",             "ドミニカ国"},
                {"DO", "", "República Dominicana",          "République dominicaine",   "Dominikanische Republik", "ドミニカ共和国"},
                {"TP", "", "Timor Oriental",                "Timor-Oriental",           "Osttimor",             "東チモール"},
                {"EC", "", "Ecuador",                       "Équateur",                 "Ecuador",              "エクアドル"},
                {"EG", "", "Egipto",                        "Égypte",                   "Ägypten",              "エジプト"},
                {"SV", "", "El Salvador",                   "Salvador",                 "El Salvador",          "エルサルバドル"},
                {"EN", "", "Inglaterra",                    "Angleterre",               "England",              "イングランド"},
                {"GQ", "", "Guinea Ecuatorial",             "Guinée équatoriale",       "Äquatorial-Guinea",    "赤道ギニア"},
                {"EE", "", "Estonia",                       "Estonie",                  "Estland",              "エストニア"},
                {"ET", "", "Etiopía",                       "Éthiopie",                 "Äthiopien",            "エチオピア"},
                {"FK", "", "Islas Malvinas",                "Îles Malouines",           "Falkland-Inseln",      "フォークランド諸島"},
                {"FO", "", "Islas Feroe",                   "Îles Féroé",               "Faröer-Inseln",        "フェロー諸島"},
                {"FJ", "", "Fiyi",                          "Fidji",                    "Fiji",                 "フィジー"},
                {"FI", "", "Finlandia",                     "Finlande",                 "Finnland",             "フィンランド"},
                {"FR", "", "Francia",                       "France",                   "Frankreich",           "フランス"},
                {"GF", "", "Guayana Francesa",              "Guinée française",         "Französisch-Guayana",  "仏領ガイアナ"},
                {"TF", "", "Territorios australes franceses", "Territoires français de l'hémisphère sud", "Französische Südterritorien", "仏領極南諸島"},
                {"GA", "", "Gabón",                         "Gabon",                    "Gabun",                "ガボン"},
                {"GM", "", "Gambia",                        "Gambie",                   "Gambia",               "ガンビア"},
                {"GE", "", "Georgia",                       "Géorgie",                  "Georgien",             "グルジア"},
                {"DE", "", "Alemania",                      "Allemagne",                "Deutschland",          "ドイツ"},
                {"GH", "", "Ghana",                         "Ghana",                    "Ghana",                "ガーナ"},
                {"GI", "", "Gibraltar",                     "Gibraltar",                "Gibraltar",            "ジブラルタル"},
                {"GB", "", "Gran Bretaña",                  "Grande-Bretagne",          "Großbritannien",       "グレートブリテン"},
                {"GR", "", "Grecia",                        "Grèce",                    "Griechenland",         "ギリシャ"},
                {"GL", "", "Groenlandia",                   "Groenland",                "Grönland",             "グリーンランド"},
                {"GD", "", "Granada",                       "Grenade",                  "Grenada",              "グレナダ"},
                {"GP", "", "Guadalupe (Francia)",           "Guadeloupe",               "Guadeloupe (Franz.)",  "グアドループ島 (仏領)"},
                {"GU", "", "Guam (EE. UU.)",                "Guam (États-Unis)",        "Guam (USA)",           "グアム (米領)"},
                {"GT", "", "Guatemala",                     "Guatemala",                "Guatemala",            "グアテマラ"},
                {"GN", "", "Guinea",                        "Guinée",                   "Guinea",               "ギニア"},
                {"GW", "", "Guinea-Bissau",                 "Guinée-Bissau",            "Guinea-Bissau",        "ギニアビサウ"},
                {"GY", "", "Guyana",                        "Guyana",                   "Guayana",              "ガイアナ"},
                {"HT", "", "Haití",                         "Haïti",                    "Haiti",                "ハイチ"},
                {"HM", "", "Islas Heard y McDonald",        "Îles Heard et McDonald",   "Heard- und McDonald-Inseln", "ヘアド島・マクドナルド諸島"},
                {"HN", "", "Honduras",                      "Honduras",                 "Honduras",             "ホンジュラス"},
                {"HK", "", "Hong Kong",                     "Hong Kong",                "Hongkong",             "香港"},
                {"HU", "", "Hungría",                       "Hongrie",                  "Ungarn",               "ハンガリー"},
                {"IS", "", "Islandia",                      "Islande",                  "Island",               "アイスランド"},
                {"IN", "", "India",                         "Inde",                     "Indien",               "インディア"},
                {"ID", "", "Indonesia",                     "Indonésie",                "Indonesien",           "インドネシア"},
                {"IE", "", "Irlanda",                       "Irlande",                  "Irland",               "アイルランド"},
                {"IL", "", "Israel",                        "Israël",                   "Israel",               "イスラエル"},
                {"IT", "", "Italia",                        "Italie",                   "Italien",              "イタリア"},
                {"JM", "", "Jamaica",                       "Jamaïque",                 "Jamaika",              "ジャマイカ"},
                {"JP", "", "Japón",                         "Japon",                    "Japan",                "日本"},
                {"JO", "", "Jordania",                      "Jordanie",                 "Jordanien",            "ヨルダン"},
                {"KZ", "", "Kazajistán",                    "Kazakhstan",               "Kasachstan",           "カザフスタン"},
                {"KE", "", "Kenia",                         "Kenya",                    "Kenia",                "ケニア"},
                {"KI", "", "Kiribati",                      "Kiribati",                 "Kiribati",             "キリバス"},
                {"KW", "", "Kuwait",                        "Koweït",                   "Kuwait",               "クウェート"},
                {"KG", "", "Kirguizistán",                  "Kyrghizistan",             "Kirgisistan",          "キルギスタン"},
                {"LA", "", "Laos",                          "Laos",                     "Laos",                 "ラオス"},
                {"LV", "", "Letonia",                       "Lettonie",                 "Lettland",             "ラトビア"},
                {"LB", "", "Líbano",                        "Liban",                    "Libanon",              "レバノン"},
                {"LS", "", "Lesoto",                        "Lesotho",                  "Lesotho",              "レソト"},
                {"LI", "", "Liechtenstein",                 "Liechtenstein",            "Liechtenstein",        "リヒテンシュタイン"},
                {"LT", "", "Lituania",                      "Lituanie",                 "Litauen",              "リトアニア"},
                {"LU", "", "Luxemburgo",                    "Luxembourg",               "Luxemburg",            "ルクセンブルグ"},
                {"MO", "", "Macao",                         "Macao",                    "Macau",                "マカオ"},
                {"MK", "", "Macedonia",                     "Macédoine",                "Mazedonien",           "マケドニア"},
                {"MG", "", "Madagascar",                    "Madagascar",               "Madagaskar",           "マダガスカル"},
                {"MW", "", "Malaui",                        "Malawi",                   "Malawi",               "マラウイ"},
                {"MY", "", "Malasia",                       "Malaisie",                 "Malaysia",             "マレーシア"},
                {"MV", "", "Maldivas",                      "Maldives",                 "Malediven",            "モルジブ"},
                {"ML", "", "Mali",                          "Mali",                     "Mali",                 "マリ"},
                {"MT", "", "Malta",                         "Malte",                    "Malta",                "マルタ"},
                {"MH", "", "Islas Marshall",                "Îles Marshall",            "Marshall-Inseln",      "マーシャル諸島"},
                {"MQ", "", "Martinica (Francia)",           "Martinique",               "Martinique (Franz.)",  "マルチニーク島 (仏領)"},
                {"MR", "", "Mauritania",                    "Mauritanie",               "Mauretanien",          "モーリタニア"},
                {"MU", "", "Mauricio",                      "Maurice",                  "Mauritius",            "モーリシャス"},
                {"YT", "", "Mayotte",                       "Mayotte",                  "Mayotte",              "マイヨット島"},
                {"MX", "", "México",                        "Mexique",                  "Mexiko",               "メキシコ"},
                {"FM", "", "Micronesia",                    "Micronésie",               "Mikronesien",          "ミクロネシア"},
                {"MD", "", "Moldavia",                      "Moldavie",                 "Moldawien",            "モルドバ"},
                {"MC", "", "Mónaco",                        "Monaco",                   "Monaco",               "モナコ"},
                {"MN", "", "Mongolia",                      "Mongolie",                 "Mongolei",             "モンゴル"},
                {"MS", "", "Montserrat",                    "Montserrat",               "Montserrat",           "モンセラット"},
                {"MA", "", "Marruecos",                     "Maroc",                    "Marokko",              "モロッコ"},
                {"MZ", "", "Mozambique",                    "Mozambique",               "Mozambique",           "モザンビーク"},
                {"NA", "", "Namibia",                       "Namibie",                  "Namibia",              "ナミビア"},
                {"NR", "", "Nauru",                         "Nauru",                    "Nauru",                "ナウル"},
                {"NP", "", "Nepal",                         "Népal",                    "Nepal",                "ネパール"},
                {"NL", "", "Países Bajos",                  "Pays-Bas",                 "Niederlande",          "オランダ"},
                {"AN", "", "Antillas Neerlandesas",         "Antilles néerlandaises",   "Niederländische Antillen", "オランダ領アンティル"},
                {"NC", "", "Nueva Caledonia (Francia)",     "Nouvelle-Calédonie",       "Neukaledonien (Frankreich)", "ニューカレドニア (仏領)"},
                {"NZ", "", "Nueva Zelanda",                 "Nouvelle-Zélande",         "Neuseeland",           "ニュージーランド"},
                {"NI", "", "Nicaragua",                     "Nicaragua",                "Nicaragua",            "ニカラグア"},
                {"NE", "", "Níger",                         "Niger",                    "Niger",                "ニジェール"},
                {"NG", "", "Nigeria",                       "Nigeria",                  "Nigeria",              "ナイジェリア"},
                {"NU", "", "Niue",                          "Niue",                     "Niue",                 "ニウエ"},
                {"OR", "", "Org. sin ánimo de lucro",       "Organisme à but non lucratif", "Gemeinnützige Organisation", "非営利会社"},
                {"NF", "", "Isla Norfolk",                  "Norfolk",                  "Norfolk-Insel",        "ノーフォーク島"},
                {"MP", "", "Islas Marianas del Norte",      "Îles Mariannes du Nord",   "Nördliche Marianen",   "北マリアナ諸島"},
                {"NO", "", "Noruega",                       "Norvège",                  "Norwegen",             "ノルウェイ"},
                {"OM", "", "Omán",                          "Oman",                     "Oman",                 "オマーン"},
                {"PK", "", "Pakistán",                      "Pakistan",                 "Pakistan",             "パキスタン"},
                {"PW", "", "Palaos",                        "Palaos",                   "Palau",                "パラオ"},
                {"PA", "", "Panamá",                        "Panama",                   "Panama",               "パナマ"},
                {"PG", "", "Papúa-Nueva Guinea",            "Papouasie-Nouvelle-Guinée", "Papua-Neuguinea",      "パプアニューギニア"},
                {"PY", "", "Paraguay",                      "Paraguay",                 "Paraguay",             "パラグアイ"},
                {"PE", "", "Perú",                          "Pérou",                    "Peru",                 "ペルー"},
                {"PH", "", "Filipinas",                     "Philippines",              "Philippinen",          "フィリピン"},
                {"PN", "", "Islas Pitcairn",                "Île Pitcairn",             "Pitcairn-Insel",       "ピトケアン島"},
                {"PL", "", "Polonia",                       "Pologne",                  "Polen",                "ポーランド"},
                {"PF", "", "Polinesia (Francia)",           "Polynésie française",      "Polynesien (Frankreich)", "ポリネシア (仏領)"},
                {"PT", "", "Portugal",                      "Portugal",                 "Portugal",             "ポルトガル"},
                {"PR", "", "Puerto Rico",                   "Porto Rico",               "Puerto Rico",          "プエルトリコ"},
                {"QA", "", "Qatar",                         "Qatar",                    "Katar",                "カタール"},
                {"RE", "", "Reunión (Francia)",             "Réunion",                  "Reunion (Frankreich)", "レユニオン島 (仏領)"},
                {"RO", "", "Rumanía",                       "Roumanie",                 "Rumänien",             "ルーマニア"},
                {"RU", "", "Rusia",                         "Russie",                   "Russland",             "ロシア"},
                {"RW", "", "Ruanda",                        "Rwanda",                   "Ruanda",               "ルワンダ"},
                {"GS", "", "Islas Georgia del Sur y Sandwich del Sur", "Géorgie du Sud et îles Sandwich", "S. Georgia und S. Sandwich", "サウスジョージア・サウスサンドウィッチ諸島"},
                {"SH", "", "Santa Elena",                   "Sainte-Hélène",            "St. Helena",           "セントヘレナ"},
                {"KN", "", "San Cristóbal y Nieves",        "Saint-Christophe et Niévès", "St. Kitts und Nevis", "セントクリストファー・ネイビス"},
                {"LC", "", "Santa Lucía",                   "Sainte-Lucie",             "St. Lucia",            "セントルシア"},
                {"PM", "", "San Pedro y Miquelón",          "Saint-Pierre-et-Miquelon", "St. Pierre und Miquel","サンピエール・ミクロン"},
                {"ST", "", "Santo Tomé y Príncipe",         "Sao Tomé et Príncipe",     "St. Tome und Principe","サントメ・プリンシペ"},
                {"VC", "", "San Vicente y las Granadinas",  "Saint-Vincent et les Grenadines", "St. Vincent und Grenada", "セントビンセントおよびグレナディーン諸島"},
                {"WS", "", "Samoa",                         "Samoa",                    "Samoa",                "サモア"},
                {"SM", "", "San Marino",                    "Saint-Marin",              "San Marino",           "サンマリノ"},
                {"SA", "", "Arabia Saudí",                  "Arabie Saoudite",          "Saudi-Arabien",        "サウジアラビア"},
                {"SF", "", "Escocia",                       "Écosse",                   "Schottland",           "スコットランド"},
                {"SN", "", "Senegal",                       "Sénégal",                  "Senegal",              "セネガル"},
                {"SC", "", "Seychelles",                    "Seychelles",               "Seychellen",           "セイシェル"},
                {"SL", "", "Sierra Leona",                  "Sierra Leone",             "Sierra Leone",         "シエラオネ"},
                {"SG", "", "Singapur",                      "Singapour",                "Singapur",             "シンガポール"},
                {"SK", "", "Eslovaquia",                    "Slovaquie",                "Slowakische Republik", "スロバキア共和国"},
                {"SI", "", "Eslovenia",                     "Slovénie",                 "Slowenien",            "スロベニア"},
                {"SB", "", "Islas Salomón",                 "Îles Salomon",             "Salomon-Inseln",       "ソロモン諸島"},
                {"SO", "", "Somalia",                       "Somalie",                  "Somalia",              "ソマリア"},
                {"ZA", "", "Suráfrica",                     "Afrique du Sud",           "Südafrika",            "南アフリカ"},
                {"KR", "", "Corea del Sur",                 "Corée du Sud",             "Südkorea",             "韓国"},
                {"ES", "", "España",                        "Espagne",                  "Spanien",              "スペイン"},
                {"LK", "", "Sri Lanka",                     "Sri Lanka",                "Sri Lanka",            "スリランカ"},
                {"SR", "", "Surinam",                       "Surinam",                  "Surinam",              "スリナム"},
                {"SJ", "", "Svalbard y Jan Mayen",          "Îles Svalbard et Jan Mayen", "Svalbard und Jan Mayen", "スバールバル諸島・ヤンマイエン島"},
                {"SZ", "", "Suazilandia",                   "Swaziland",                "Swasiland",            "スワジランド"},
                {"SE", "", "Suecia",                        "Suède",                    "Schweden",             "スウェーデン"},
                {"CH", "", "Suiza",                         "Suisse",                   "Schweiz",              "スイス"},
                {"TJ", "", "Tayikistán",                    "Tadjikistan",              "Tadschikistan",        "タジキスタン"},
                {"TW", "", "Taiwán",                        "Taïwan",                   "Taiwan",               "台湾"},
                {"TZ", "", "Tanzania",                      "Tanzanie",                 "Tansania",             "タンザニア"},
                {"TH", "", "Tailandia",                     "Thaïlande",                "Thailand",             "タイ"},
                {"TG", "", "Togo",                          "Togo",                     "Togo",                 "トーゴ"},
                {"TK", "", "Tokelau",                       "Tokelau",                  "Tokelau",              "トケラウ諸島"},
                {"TO", "", "Tonga",                         "Tonga",                    "Tonga",                "トンガ"},
                {"TT", "", "Trinidad y Tobago",             "Trinité-et-Tobago",        "Trinidad und Tobago",  "トリニダード・トバゴ"},
                {"TN", "", "Túnez",                         "Tunisie",                  "Tunesien",             "チュニジア"},
                {"TR", "", "Turquía",                       "Turquie",                  "Türkei",               "トルコ"},
                {"TM", "", "Turkmenistán",                  "Turkménistan",             "Turkmenistan",         "トルクメニスタン"},
                {"TC", "", "Islas Turcas y Caicos",         "Îles Turks et Caicos",     "Turks- und Caicos-Inseln", "タークス諸島・カイコス諸島"},
                {"TV", "", "Tuvalu",                        "Tuvalu",                   "Tuvalu",               "ツバル"},
                {"UG", "", "Uganda",                        "Ouganda",                  "Uganda",               "ウガンダ"},
                {"UA", "", "Ucrania",                       "Ukraine",                  "Ukraine",              "ウクライナ"},
                {"AE", "", "Emiratos Árabes Unidos",        "Émirats Arabes Unis",      "Vereinigte Arabische Emirate", "アラブ首長国連邦"},
                {"UK", "", "Reino Unido",                   "Royaume-Uni",              "Vereinigtes Königreich", "英国"},
                {"US", "", "Estados Unidos",                "États-Unis",               "Vereinigte Staaten",   "米国"},
                {"UY", "", "Uruguay",                       "Uruguay",                  "Uruguay",              "ウルグアイ"},
                {"UM", "", "Islas menores alejadas de los Estados Unidos", "Îles mineures éloignées des États-Unis", "Amerikanisch-Ozeanien", "その他の米領諸島"},
                {"UZ", "", "Uzbekistán",                    "Ouzbékistan",              "Usbekistan",           "ウズベキスタン"},
                {"VU", "", "Vanuatu",                       "Vanuatu",                  "Vanuatu",              "バヌアツ"},
                {"VA", "", "El Vaticano",                   "État de la Cité du Vatican","Vatikanstaat",        "バチカン市国"},
                {"VE", "", "Venezuela",                     "Venezuela",                "Venezuela",            "ベネズエラ"},
                {"VN", "", "Vietnam",                       "Viêt-Nam",                 "Vietnam",              "ベトナム"},
                {"VG", "", "Islas Vírgenes Británicas",     "Îles Vierges (britanniques)", "Jungferninseln (Brit.)", "バージン諸島 (英領)"},
                {"VI", "", "Islas Vírgenes Americanas (EE. UU.)", "Îles Vierges (américaines)", "Jungferninseln (USA)", "バージン諸島 (米領)"},
                {"WF", "", "Wallis y Futuna",               "Wallis-et-Futuna",         "Wallis- und Futuna-Inseln","ワリス・フテュナ諸島"},
                {"EH", "", "Sáhara Occidental",             "Sahara Occidental",        "Westsahara",           "西サハラ"},
                {"YE", "", "Yemen",                         "Yémen",                    "Jemen",                "イエメン"},
                {"ZR", "", "Zaire",                         "Zaïre",                    "Zaire",                "ザイール"},
                {"ZM", "", "Zambia",                        "Zambie",                   "Sambia",               "ザンビア"}
            };
            // Kept in a field so LoadCountryCombo can read the rows and the language column after
            // construction.
            arrCountries = arrC;
            ////////////////////////////////////////////////////
            // US State
            string[,] arrS = 
            {
                {"GA", "Georgia", "Georgia", "Géorgie", "Georgien", "ジョージア"},
                {"AZ", "Arizona", "Arizona", "Arizona", "Arizona", "アリゾナ"},
                {"CA", "California", "California", "Californie", "Kalifornien", "カリフォルニア"},
                {"CO", "Colorado", "Colorado", "Colorado", "Colorado", "コロラド"},
                {"CT", "Connecticut", "Connecticut", "Connecticut", "Connecticut", "コネティカット"},
                {"DC", "District Of Columbia", "Distrito de Columbia", "District de Columbia", "District Of Columbia", "コロンビア特別区"},
                {"DE", "Delaware", "Delaware", "Delaware", "Delaware", "デラウェア"},
                {"FL", "Florida", "Florida", "Florida", "Florida", "フロリダ"},
                {"AK", "Alaska", "Alaska", "Alaska", "Alaska", "アラスカ"},
                {"AL", "Alabama", "Alabama", "Alabama", "Alabama", "アラバマ"},
                {"HI", "Hawaii", "Hawai", "Hawai", "Hawaii", "ハワイ"},
                {"IA", "Iowa", "Iowa", "Iowa", "Iowa", "アイオワ"},
                {"ID", "Idaho", "Idaho", "Idaho", "Idaho", "アイダホ"},
                {"IL", "Illinois", "Illinois", "Illinois", "Illinois", "イリノイ"},
                {"IN", "Indiana", "Indiana", "Indiana", "Indiana", "インディアナ"},
                {"KS", "Kansas", "Kansas", "Kansas", "Kansas", "カンザス"},
                {"KY", "Kentucky", "Kentucky", "Kentucky", "Kentucky", "ケンタッキー"},
                {"LA", "Louisiana", "Luisiana", "Louisiane", "Louisiana", "ルイジアナ"},
                {"MA", "Massachusetts", "Massachusetts", "Massachusetts", "Massachusetts", "マサチューセッツ"},
                {"MI", "Michigan", "Michigan", "Michigan", "Michigan", "ミシガン"},
                {"MN", "Minnesota", "Minnesota", "Minnesota", "Minnesota", "ミネソタ"},
                {"MO", "Missouri", "Misuri", "Missouri", "Missouri", "ミズーリ"},
                {"MS", "Mississippi", "Misisipí", "Mississippi", "Mississippi", "ミシシッピ"},
                {"MT", "Montana", "Montana", "Montana", "Montana", "モンタナ"},
                {"MD", "Maryland", "Maryland", "Maryland", "Maryland", "メリーランド"},
                {"ME", "Maine", "Maine", "Maine", "Maine", "メーン"},
                {"SC", "South Carolina", "Carolina del Sur", "Caroline du Sud", "South Carolina", "サウスカロライナ"},
                {"SD", "South Dakota", "Dakota del Sur", "Dakota du Sud", "South Dakota", "サウスダコタ"},
                {"RI", "Rhode Island", "Rhode Island", "Rhode Island", "Rhode Island", "ロードアイランド"},
                {"VT", "Vermont", "Vermont", "Vermont", "Vermont", "バーモント"},
                {"WA", "Washington", "Washington", "Washington", "Washington", "ワシントン"},
                {"WI", "Wisconsin", "Wisconsin", "Wisconsin", "Wisconsin", "ウィスコンシン"},
                {"WV", "West Virginia", "Virginia Occidental", "Virginie Occidentale", "West Virginia", "ウエストバージニア"},
                {"WY", "Wyoming", "Wyoming", "Wyoming", "Wyoming", "ワイオミング"},
                {"TN", "Tennessee", "Tennessee", "Tennessee", "Tennessee", "テネシー"},
                {"TX", "Texas", "Texas", "Texas", "Texas", "テキサス"},
                {"UT", "Utah", "Utah", "Utah", "Utah", "ユタ"},
                {"VA", "Virginia", "Virginia", "Virginie", "Virginia", "バージニア"},
                {"NH", "New Hampshire", "Nueva Hampshire", "New Hampshire", "New Hampshire", "ニューハンプシャー"},
                {"NJ", "New Jersey", "Nueva Jersey", "New Jersey", "New Jersey", "ニュージャージー"},
                {"NM", "New Mexico", "Nuevo México", "Nouveau Mexique", "New Mexico", "ニューメキシコ"},
                {"NC", "North Carolina", "Carolina del Norte", "Caroline du Nord", "North Carolina", "ノースカロライナ"},
                {"ND", "North Dakota", "Dakota del Norte", "Dakota du Nord", "North Dakota", "ノースダコタ"},
                {"NE", "Nebraska", "Nebraska", "Nebraska", "Nebraska", "ネブラスカ"},
                {"OR", "Oregon", "Oregón", "Oregon", "Oregon", "オレゴン"},
                {"PA", "Pennsylvania", "Pensilvania", "Pennsylvanie", "Pennsylvania", "ペンシルベニア"},
                {"AR", "Arkansas", "Arkansas", "Arkansas", "Arkansas", "アーカンソー"},
                {"NV", "Nevada", "Nevada", "Nevada", "Nevada", "ネバダ"},
                {"NY", "New York", "Nueva York", "New York", "New York", "ニューヨーク"},
                {"OH", "Ohio", "Ohio", "Ohio", "Ohio", "オハイオ"},
                {"OK", "Oklahoma", "Oklahoma", "Oklahoma", "Oklahoma", "オクラホマ"},
                {"AP", "Armed Forces - Pacific", "AF Pacific", "AF Pacifique", "AF Pazifik", "米空軍環太平洋地域"},
                {"AE", "Armed Forces - Europe", "AF Europa", "AF Europe", "AF Europa", "米空軍欧州"},
                {"AA", "Armed Forces - USA/Canada", "AF Amer (con excepción de Canadá)", "AF Amer (excepté le Canada)", "AF Amerika (außer Kanada)", "米空軍アメリカ (カナダを除く)"}
            };
            // GetStateArray returns this table for the code "US".
            arrStatesUS = arrS;
            ////////////////////////////////////////////////////////
            // Australia State
            //
            string[,] arrA = 
            {
                {"QLD", "Queensland", "Queensland", "Queensland", "Queensland", "クイーンズランド"},
                {"SA", "South Australia", "Australia del Sur", "Australie Méridionale", "Südaustralien", "サウスオーストラリア"},
                {"TAS", "Tasmania", "Tasmania", "Tasmanie", "Tasmanien", "タスマニア"},
                {"VIC", "Victoria", "Victoria", "Victoria", "Victoria", "ビクトリア"},
                {"NSW", "New South Wales", "Nueva Gales del Sur", "Nouvelle-Galles du Sud", "New South Wales", "ニューサウスウェールズ"},
                {" NT", "Northern Territory", "Territorio del Norte", "Territoire du Nord", "Northern Territory", "ノーザンテリトリー"},
                {" WA", "Western Australia", "Australia Occidental", "Australie Occidentale", "Westaustralien", "ウェスタンオーストラリア"},
                {"ACT", "Australian Capital Territory", "Territorio de la capital de Australia", "Territoire de la capitale de l'Australie", "Australian Capital Territory", "オーストラリア首都特別区"}
            };
            // GetStateArray returns this table for the code "AU".
            arrStatesAUS = arrA;
            ////////////////////////////////////////////////////
            // Canada Province
            //
            string[,] arrP = 
            {
                {"NU", "Nunavut", "Nunavut", "Nunavut", "Nunavut", "ヌナバット"},
                {"AB", "Alberta", "Alberta", "Alberta", "Alberta", "アルバータ"},
                {"BC", "British Columbia", "Columbia Británica", "Colombie-Britannique", "Britisch-Kolumbien", "ブリティッシュ コロンビア"},
                {"MB", "Manitoba", "Manitoba", "Manitoba", "Manitoba", "マニトバ"},
                {"NT", "Northwest Territories", "Territorios del Noroeste", "Territoires du Nord-Ouest", "Northwest Territories", "ノースウェスト"},
                {"NS", "Nova Scotia", "Nueva Escocia", "Nouvelle-Écosse", "Nova Scotia", "ノバスコシア"},
                {"ON", "Ontario", "Ontario", "Ontario", "Ontario", "オンタリオ"},
                {"NB", "New Brunswick", "Nueva Brunswick", "Nouveau-Brunswick", "New Brunswick", "ニューブランズウィック"},
                {"NF", "Newfoundland", "Terranova", "Terre-Neuve", "Neufundland", "ニューファンドランド"},
                {"QC", "Quebec", "Quebec", "Quebec", "Quebec", "ケベック"},
                {"PE", "Prince Edward Island", "Isla Príncipe Eduardo", "Île-du-Prince-Édouard", "Prinz-Edward-Inseln", "プリンスエドワードアイランド"},
                {"SK", "Saskatchewan", "Saskatchewan", "Saskatchewan", "Saskatchewan", "サスカチュワン"},
                {"YT", "Yukon", "Yukón", "Territoire du Yukon", "Yukon", "ユーコン"}
            };
            // GetStateArray returns this table for the code "CA", the same two-letter code both
            // country fill paths give for Canada.
            arrStatesCND = arrP;
            InitializeComponent();
            // MapLangIndex must run before LoadCountryCombo, which chooses between the translated
            // table and the system region list by this value.
            _idxLang = MapLangIndex();
            // Only the country list is filled here. The state list stays empty until a country is
            // picked and cmbCountry_SelectionChanged calls LoadStateCombo.
            LoadCountryCombo();
        }

        /// <summary>
        /// Supplies the key when the key box is hidden or collapsed. When the box is visible, its
        /// text replaces this value at submit time.
        /// </summary>
        public void SetProductKey(string sProductKey)
        {
            _productKey = sProductKey;
        }

        /// <summary>
        /// Compares the full culture name exactly, so only these four culture names select a
        /// translation. Any other name, for example es-MX or fr-CA, falls back to ENU.
        /// </summary>
        LANGIDX MapLangIndex()
        {
            // Each branch reads the resource culture name, so the dialog follows the language of
            // the string resources rather than the thread culture.
            if (telviVel.Properties.Resources.Culture.Name == "es-ES")
                return LANGIDX.ESP;
            else if (telviVel.Properties.Resources.Culture.Name == "fr-FR")
                return LANGIDX.FRE;
            else if (telviVel.Properties.Resources.Culture.Name == "de-DE")
                return LANGIDX.DEU;
            else if (telviVel.Properties.Resources.Culture.Name == "ja-JP")
                return LANGIDX.JAP;
            else
                return LANGIDX.ENU;
        }

        /// <summary>
        /// Maps a two-letter country code to its subdivision table. Any other code, such as "FR",
        /// yields null, which LoadStateCombo treats as a country with no states.
        /// </summary>
        string[,] GetStateArray( string isoCountry )
        {
            if( isoCountry == "US" )
            {
                return arrStatesUS;
            }
            else if( isoCountry == "AU" )
            {
                return arrStatesAUS;
            }
            else if( isoCountry == "CA" )
            {
                return arrStatesCND;
            }
            // Null is the signal for an empty, disabled state list, not an error.
            return null;
        }
        
        /// <summary>
        /// Runs once when the dialog loads, so both flags must already be set. Collapsed controls
        /// take no layout space, so the remaining rows close up. Both blocks can apply at once; the
        /// second also hides the key box, so HideEnterKeyBox adds nothing when registration is
        /// hidden.
        /// </summary>
        private void MVEnterProductKeySony_Loaded(object sender, RoutedEventArgs e)
        {
            // Hides the key row only. On OK, ConsolidateEntries then keeps the key passed to
            // SetProductKey, because the box is no longer visible.
            if (_hideEnterKeyBox)
            {
                lblProductkeys.Visibility   = System.Windows.Visibility.Collapsed;
                tbxProductKeys.Visibility   = System.Windows.Visibility.Collapsed;
                ErrPdtKey.Visibility        = System.Windows.Visibility.Collapsed;
            }

            // Hides the key row together with every registration row. ConsolidateEntries, whose
            // ClearAllErrorMarks would turn these marks back to Hidden, is never reached on this
            // path, so they stay collapsed.
            if (_hideRegistration)
            {
                lblProductkeys.Visibility   = System.Windows.Visibility.Collapsed;
                tbxProductKeys.Visibility   = System.Windows.Visibility.Collapsed;
                ErrPdtKey.Visibility        = System.Windows.Visibility.Collapsed;

                // The email, confirmation, name, country, address and state rows go because
                // btnOk_Click does not read them when registration is hidden.
                lblEmail.Visibility         = System.Windows.Visibility.Collapsed;
                tbxEmail.Visibility         = System.Windows.Visibility.Collapsed;
                ErrEmail.Visibility         = System.Windows.Visibility.Collapsed;

                lblConfirmEmail.Visibility  = System.Windows.Visibility.Collapsed;
                tbxConfirmEmail.Visibility  = System.Windows.Visibility.Collapsed;
                ErrEmailConfirm.Visibility  = System.Windows.Visibility.Collapsed;

                lblLastName.Visibility      = System.Windows.Visibility.Collapsed;
                tbxLastName.Visibility      = System.Windows.Visibility.Collapsed;
                ErrLastName.Visibility      = System.Windows.Visibility.Collapsed;

                lblFirstName.Visibility     = System.Windows.Visibility.Collapsed;
                tbxFirstName.Visibility     = System.Windows.Visibility.Collapsed;
                ErrFirstName.Visibility     = System.Windows.Visibility.Collapsed;

                lblCountry.Visibility       = System.Windows.Visibility.Collapsed;
                cmbCountry.Visibility       = System.Windows.Visibility.Collapsed;
                ErrCountry.Visibility       = System.Windows.Visibility.Collapsed;

                lblAddress.Visibility       = System.Windows.Visibility.Collapsed;
                tbxAddress.Visibility       = System.Windows.Visibility.Collapsed;
                ErrAddress.Visibility       = System.Windows.Visibility.Collapsed;

                // City and postal code have no error marks, matching ConsolidateEntries, which
                // never checks them and sends them as typed, possibly empty.
                lblCity.Visibility          = System.Windows.Visibility.Collapsed;
                tbxCity.Visibility          = System.Windows.Visibility.Collapsed;
                lblState.Visibility         = System.Windows.Visibility.Collapsed;
                cmbState.Visibility         = System.Windows.Visibility.Collapsed;
                ErrState.Visibility         = System.Windows.Visibility.Collapsed;

                lblPostal.Visibility        = System.Windows.Visibility.Collapsed;
                tbxPostal.Visibility        = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Rebuilds the state list for the chosen country code. For "FR", GetStateArray returns
        /// null, nothing is added and the combo is disabled; ConsolidateEntries then neither
        /// requires a state nor sends one.
        /// </summary>
        void LoadStateCombo(string isoCountry)
        {
            // Clearing first stops the states of the previously chosen country from mixing with
            // the new ones.
            cmbState.Items.Clear();

            // When the language is ISO, no names are loaded and the list stays empty and disabled.
            if (_idxLang != LANGIDX.ISO)
            {
                string[,] arrS = GetStateArray(isoCountry);
                if (arrS != null)
                {
                    // The enum value is used as the table column. The bound check keeps a value
                    // past the last column from indexing out of range; such a value leaves the
                    // list empty.
                    int idxLang = (int)_idxLang;
                    int maxLang = arrS.GetLength(1);
                    if (idxLang < maxLang)
                    {
                        int maxState = arrS.GetLength(0);
                        for (int s = 0; s < maxState; s++)
                        {
                            // The display text comes from the language column and the key from
                            // column 0. The submitted state is therefore the code in every
                            // language, for example "QC" for Quebec, whether it is shown as Quebec
                            // or ケベック.
                            cmbState.Items.Add(new RegionItem(arrS[s, idxLang], arrS[s, 0]));
                        }
                    }
                }
            }

            // Sorting by display name orders the list alphabetically in the user's language rather
            // than in table order.
            SortComboList(ref cmbState, "DisplayName");

            // Enabled only when at least one state was added. This flag, not the country code, is
            // what makes a state required in ConsolidateEntries.
            cmbState.IsEnabled = (0 < cmbState.Items.Count);
        }

        //////////////////////////////////////////////////////////////
        // sSortby : Number / Date / DisplayName / ...
        //
        void SortComboList(ref ComboBox combo, string sSortby)
        {
            // Sorts the items view through SortDescriptions rather than reordering the items. The
            // property name must be a property of the items, here the DisplayName of RegionItem,
            // for the sort to order them.
            SortDescription sd = new SortDescription(sSortby, ListSortDirection.Ascending);
            combo.Items.SortDescriptions.Add(sd);
            // Refresh reapplies the view so that items already in the combo appear in sorted
            // order.
            combo.Items.Refresh();
        }

        /// <summary>
        /// Fills the country list either from the translated column of arrCountries or, for
        /// English, from the regions the system knows. Both paths store the two-letter code as the
        /// item key, so selection handling and the profile string work the same either way.
        /// </summary>
        void LoadCountryCombo()
        {
           // ENU goes to the system path because its column in arrCountries is empty, so
           // translated names are used only for ESP, FRE, DEU and JAP.
           if (_idxLang != LANGIDX.ISO && _idxLang != LANGIDX.ENU)
            {
                // Same column bound check as in LoadStateCombo; a column past the table's width
                // falls through to the system region list.
                int maxLang = arrCountries.GetLength(1);
                int idxLang = (int)_idxLang;
                if (idxLang < maxLang)
                {
                    int maxCtry = arrCountries.GetLength(0);
                    for (int j = 0; j < maxCtry; j++)
                    {
                        // Column 0 gives the code, for example "DE" for the row shown as
                        // "Alemania" under ESP.
                        cmbCountry.Items.Add(new RegionItem(arrCountries[j, idxLang], arrCountries[j, 0]));
                    }

                    SortComboList(ref cmbCountry, "DisplayName");
                    // Returning here skips the system path, so the list is not filled twice.
                    return;
                }
            }

            // Tracks the English names already added. Several cultures share one region, for
            // example en-CA and fr-CA both give Canada, so only the first is kept and the list has
            // no duplicates.
            List<string> regionNameList = new List<string>();

            // Only cultures that carry a region can give a RegionInfo, and the set returned
            // depends on the cultures present on the machine, so the English country list can
            // differ between systems.
            CultureInfo[] cultureList = CultureInfo.GetCultures(CultureTypes.SpecificCultures | CultureTypes.InstalledWin32Cultures);

            foreach (CultureInfo culture in cultureList)
            {
                try
                {
                    // Building a region from a culture that has none throws, and the empty catch
                    // below skips that culture so one failure does not stop the list.
                    RegionInfo region = new RegionInfo(culture.LCID);
                    if (!(regionNameList.Contains(region.EnglishName)))
                    {
                        regionNameList.Add(region.EnglishName);
                        // The English name is shown and the two-letter region code is kept, for
                        // example "US", so the codes that reach GetStateArray match those from the
                        // translated table.
                        cmbCountry.Items.Add(new RegionItem(region.EnglishName, region.TwoLetterISORegionName));
                    }
                }
                catch {}
            }

            // Sorting is needed because cultures arrive in system order, not by country name.
            SortComboList(ref cmbCountry, "DisplayName");
        }

        #region Combo
        /// <summary>
        /// Each country pick reloads the state list for that country. The selected item is cast to
        /// RegionItem because both fill paths add only RegionItem objects.
        /// </summary>
        void cmbCountry_SelectionChanged(object obj, SelectionChangedEventArgs args)
        {
            ComboBox combo = obj as ComboBox;
            RegionItem item = (RegionItem)combo.SelectedItem;
            // TwoCharISO is the code from column 0 or from the region, so "US", "AU" and "CA"
            // select a state table.
            LoadStateCombo(item.TwoCharISO);
        }
        #endregion Combo

        /// <summary>
        /// Resets the marks at the start of every validation so marks from the previous attempt
        /// disappear. Hidden keeps each mark's space, so the layout does not shift between
        /// attempts.
        /// </summary>
        void ClearAllErrorMarks()
        {
            ErrPdtKey.Visibility = System.Windows.Visibility.Hidden;
            ErrEmail.Visibility = System.Windows.Visibility.Hidden;
            ErrEmailConfirm.Visibility = System.Windows.Visibility.Hidden;
            ErrLastName.Visibility = System.Windows.Visibility.Hidden;
            ErrFirstName.Visibility = System.Windows.Visibility.Hidden;
            ErrCountry.Visibility = System.Windows.Visibility.Hidden;
            ErrAddress.Visibility = System.Windows.Visibility.Hidden;
            ErrState.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Validates the form in a fixed order and builds the profile string on success; sInfo
        /// stays "" on every failure. The email match, the email format and the key are checked one
        /// at a time, each stopping with its own message. After them, all required fields are
        /// checked together, so every missing one gets a mark and one message covers them all.
        /// </summary>
        bool ConsolidateEntries(out string sInfo)
        {
            // The out parameter must be assigned on every path, including the early returns.
            sInfo = "";

            ClearAllErrorMarks();

            string sEmail = tbxEmail.Text;
            string sConfEmail = tbxConfirmEmail.Text;
            // Compared exactly and before anything else, so a difference in letter case fails
            // here. Two empty boxes count as equal and are then stopped by the format check below.
            if (sEmail != sConfEmail)
            {
                ErrEmailConfirm.Visibility = System.Windows.Visibility.Visible;
                // The title here comes from the string resources, while the later messages take
                // the title from the engine.
                System.Windows.MessageBox.Show(telviVel.Properties.Resources.ProdKeyEmailNotMatched, telviVel.Properties.Resources.MVAppTitle);
                return false;
            }

            // IsValidEmail returns false for an empty string, so an empty email stops here with
            // the format message.
            if (!IsValidEmail(sEmail))
            {
                ErrEmail.Visibility = System.Windows.Visibility.Visible;
                System.Windows.MessageBox.Show(telviVel.Properties.Resources.EmailFormatInvalid, App.mvEngine.MvAppTitle());
                return false;
            }

            // The box text wins when it is visible; when Loaded collapsed it, the key given to
            // SetProductKey is kept.
            if( tbxProductKeys.Visibility == System.Windows.Visibility.Visible )
            {
                _productKey = tbxProductKeys.Text;
            }
            // Checked before the field checks, so a missing key is reported on its own even when
            // other fields are empty too.
            if (_productKey == "")
            {
                tbxProductKeys.Focus();
                ErrPdtKey.Visibility = System.Windows.Visibility.Visible;
                System.Windows.MessageBox.Show(telviVel.Properties.Resources.ProdKeysEmptyKey, App.mvEngine.MvAppTitle());
                return false;
            }

            // Every failing check below overwrites this, so the last one wins. The checks run
            // state, address, country, first name, last name, confirmation, email; with the
            // address and last name both empty, both get marks but focus goes to tbxLastName.
            System.Windows.UIElement uiToFocus = null;
            string sLastName = tbxLastName.Text;
            string sFirstName = tbxFirstName.Text;
            string sAddress = tbxAddress.Text;
            // An index of -1 means nothing is selected, which the checks below treat as missing.
            int idxCombo0 = cmbCountry.SelectedIndex;
            int idxCombo1 = cmbState.SelectedIndex;

            // A state is required only while cmbState is enabled, that is, when the chosen country
            // has a state table.
            if (cmbState.IsEnabled && idxCombo1 == -1)
            {
                ErrState.Visibility = System.Windows.Visibility.Visible;
                uiToFocus = cmbState;
            }

            // IsNullOrEmpty does not trim, so an address of spaces only passes.
            if (string.IsNullOrEmpty(sAddress))
            {
                ErrAddress.Visibility = System.Windows.Visibility.Visible;
                uiToFocus = tbxAddress;
            }

            // Without a country the state combo is empty and disabled, so only this mark appears
            // for that row.
            if (idxCombo0 == -1)
            {
                ErrCountry.Visibility = System.Windows.Visibility.Visible;
                uiToFocus = cmbCountry;
            }

            if (string.IsNullOrEmpty(sFirstName))
            {
                ErrFirstName.Visibility = System.Windows.Visibility.Visible;
                uiToFocus = tbxFirstName;
            }

            if (string.IsNullOrEmpty(sLastName))
            {
                ErrLastName.Visibility = System.Windows.Visibility.Visible;
                uiToFocus = tbxLastName;
            }

            if (string.IsNullOrEmpty(sConfEmail))
            {
                ErrEmailConfirm.Visibility = System.Windows.Visibility.Visible;
                uiToFocus = tbxConfirmEmail;
            }

            if (string.IsNullOrEmpty(sEmail))
            {
                ErrEmail.Visibility = System.Windows.Visibility.Visible;
                uiToFocus = tbxEmail;
            }

            // One message covers all marked fields, and focus has moved to the last one checked.
            if (uiToFocus != null)
            {
                uiToFocus.Focus();
                System.Windows.MessageBox.Show(telviVel.Properties.Resources.ProdKeyCompleteAllError, App.mvEngine.MvAppTitle());
                return false;
            }
            
            // A country is selected here, since an index of -1 returned above. The state code is
            // "" when the list was disabled or empty.
            string isoCountry = ((RegionItem)cmbCountry.SelectedItem).TwoCharISO;
            string isoState   = ((idxCombo1 == -1) ? "" : ((RegionItem)cmbState.SelectedItem).TwoCharISO);

            // The fragment starts with "&" and lists the fields in a fixed order. Organization,
            // Address2, Region and Phone are always empty, and MayShareInfo and EmailOK are fixed
            // at 0. For a state of Ohio in the US it contains
            // "&StateOrProvince=OH&Region=&PostalCode=" and later "&Country=US".
            sInfo =    "&FirstName="    + sFirstName
                    +  "&LastName="     + sLastName
                    +  "&Organization=&Address1="  + sAddress
                    +  "&Address2=&City="           + tbxCity.Text
                    +  "&StateOrProvince="          + isoState
                    +  "&Region=&PostalCode="       + tbxPostal.Text
                    +  "&Country="                  + isoCountry
                    +  "&Phone=&Email="             + sEmail
                    +  "&MayShareInfo=0&EmailOK=0";
            // Reached only when every check passed, with sInfo filled.
            return true;
        }

        /// <summary>
        /// True only when the whole string matches the pattern; null or empty returns false without
        /// running the regex.
        /// </summary>
        public bool IsValidEmail(string email)
        {
            string patternStrict = @"^[-a-zA-Z0-9][-.a-zA-Z0-9]*@[-.a-zA-Z0-9]+(\.[-.a-zA-Z0-9]+)*\."
                  + @"(com|edu|info|gov|int|mil|net|org|biz|name|museum|coop|aero|pro|tv|[a-zA-Z]{2})$";

            // A new Regex is built on each call; the method keeps no state between calls.
            Regex reStrict = new Regex(patternStrict, RegexOptions.IgnorePatternWhitespace);

            bool isStrictMatch = false;
            if (string.IsNullOrEmpty(email))
            {
                isStrictMatch = false;
            }
            else
            {
                // The ^ and $ anchors make IsMatch test the whole string, so trailing text after
                // the ending fails.
                isStrictMatch = reStrict.IsMatch(email);
            }

            return isStrictMatch;
        }

        /// <summary>
        /// Checks for a network first, then gathers the key, and the profile unless registration is
        /// hidden, and submits them. The dialog closes only on success; on failure it stays open
        /// for another try, and Successful reads false.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // GetIsNetworkAvailable is true when any network interface is up. It is checked first
            // so no validation message appears when nothing could be sent.
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                System.Windows.MessageBox.Show(telviVel.Properties.Resources.MVCogenNoInternetConn, App.mvEngine.MvAppTitle());
                return;
            }

            // Stays "" on the hidden-registration path, so the engine then gets only the key.
            string sProfile = "";

            // Repeats the key handling of ConsolidateEntries here, because that method also
            // demands email, names and address and is skipped when registration is hidden.
            if (_hideRegistration)
            {
                // The box is collapsed whenever registration is hidden, so the key from
                // SetProductKey is used here.
                if (tbxProductKeys.Visibility == System.Windows.Visibility.Visible)
                {
                    _productKey = tbxProductKeys.Text;
                }
                // An empty key stops here with the error mark and message, and nothing is
                // submitted.
                if (_productKey == "")
                {
                    tbxProductKeys.Focus();
                    ErrPdtKey.Visibility = System.Windows.Visibility.Visible;
                    System.Windows.MessageBox.Show(telviVel.Properties.Resources.ProdKeysEmptyKey, App.mvEngine.MvAppTitle());
                    return;
                }
            }
            else
            {
                // On failure ConsolidateEntries has already shown its message and set the marks,
                // so the handler just returns.
                if (!ConsolidateEntries(out sProfile))
                    return;
            }
            // The engine's answer is kept in _isSuccessful so that the Successful property can
            // report it to the caller after the dialog closes.
            _isSuccessful = App.mvEngine.SubmitProductKey(sProfile, _productKey);
            if (_isSuccessful)
                this.Close();
            
        }

        /// <summary>
        /// Closes without submitting and leaves _isSuccessful untouched, so the caller sees no
        /// accepted key.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
