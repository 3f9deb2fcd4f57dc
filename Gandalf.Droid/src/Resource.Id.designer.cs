#pragma warning disable 1591

namespace Gandalf.Droid
{
	
	
	public partial class Resource
	{
		public partial class Id
		{
			
			public const int action0 = 2131230748;
			
			public const int actions = 2131230766;
			
			public const int action_bar = 2131230749;
			
			public const int action_bar_activity_content = 2131230750;
			
			public const int action_bar_container = 2131230751;
			
			public const int action_bar_root = 2131230752;
			
			public const int action_bar_spinner = 2131230753;
			
			public const int action_bar_subtitle = 2131230754;
			
			public const int action_bar_title = 2131230755;
			
			public const int action_container = 2131230756;
			
			public const int action_context_bar = 2131230757;
			
			public const int action_divider = 2131230758;
			
			public const int action_image = 2131230759;
			
			public const int action_menu_divider = 2131230760;
			
			public const int action_menu_presenter = 2131230761;
			
			public const int action_mode_bar = 2131230762;
			
			public const int action_mode_bar_stub = 2131230763;
			
			public const int action_mode_close_button = 2131230764;
			
			public const int action_text = 2131230765;
			
			public const int activity_chooser_view_content = 2131230767;
			
			public const int add = 2131230768;
			
			public const int adjust_height = 2131230769;
			
			public const int adjust_width = 2131230770;
			
			public const int AlertLeftHi = 2131230721;
			
			public const int AlertLeftStreamer = 2131230722;
			
			public const int AlertRightHi = 2131230723;
			
			public const int AlertRightStreamer = 2131230724;
			
			public const int alertTitle = 2131230771;
			
			public const int all = 2131230772;
			
			public const int ALT = 2131230720;
			
			public const int always = 2131230773;
			
			public const int arrow_bottom = 2131230774;
			
			public const int arrow_left = 2131230775;
			
			public const int arrow_right = 2131230776;
			
			public const int arrow_top = 2131230777;
			
			public const int asha_header = 2131230778;
			
			public const int async = 2131230779;
			
			public const int auto = 2131230780;
			
			public const int backgrnd = 2131230781;
			
			public const int background = 2131230782;
			
			public const int barrier = 2131230783;
			
			public const int base_permission_view_body = 2131230784;
			
			public const int base_permission_view_image = 2131230785;
			
			public const int base_permission_view_skip = 2131230786;
			
			public const int base_permission_view_title = 2131230787;
			
			public const int base_permission_view_toggle = 2131230788;
			
			public const int base_permission_view_toggle_panel = 2131230789;
			
			public const int base_permission_view_toggle_text = 2131230790;
			
			public const int beginning = 2131230791;
			
			public const int blocking = 2131230792;
			
			public const int bluetoothtext = 2131230793;
			
			public const int bottom = 2131230794;
			
			public const int bottomButtons = 2131230795;
			
			public const int bottomButtonsContainer = 2131230796;
			
			public const int brand_alternate_color = 2131230797;
			
			public const int brand_color = 2131230798;
			
			public const int brand_name = 2131230799;
			
			public const int browser_actions_header_text = 2131230800;
			
			public const int browser_actions_menu_items = 2131230803;
			
			public const int browser_actions_menu_item_icon = 2131230801;
			
			public const int browser_actions_menu_item_text = 2131230802;
			
			public const int browser_actions_menu_view = 2131230804;
			
			public const int btnAcceptCall = 2131230805;
			
			public const int btnRejectCall = 2131230806;
			
			public const int buttoncontrol = 2131230808;
			
			public const int buttonPanel = 2131230807;
			
			public const int buttons_container = 2131230809;
			
			public const int cameraBtn = 2131230810;
			
			public const int cancel_action = 2131230811;
			
			public const int cardView = 2131230812;
			
			public const int card_base_icon = 2131230813;
			
			public const int card_bg = 2131230814;
			
			public const int card_title = 2131230815;
			
			public const int card_tsg_icon = 2131230816;
			
			public const int center = 2131230817;
			
			public const int centered_logo = 2131230823;
			
			public const int centerImageView = 2131230818;
			
			public const int centerStatusLabel = 2131230819;
			
			public const int centerView = 2131230820;
			
			public const int center_horizontal = 2131230821;
			
			public const int center_vertical = 2131230822;
			
			public const int chains = 2131230824;
			
			public const int chatBtn = 2131230825;
			
			public const int chatButtonPulseAnimationRing = 2131230826;
			
			public const int chatViewHeader = 2131230827;
			
			public const int chatViewHolderFromHcpMessageTextView = 2131230828;
			
			public const int chatViewHolderFromMeMessageTextView = 2131230829;
			
			public const int chatViewMessageInputContainer = 2131230830;
			
			public const int chatViewMessageInputEditText = 2131230831;
			
			public const int chatViewRecyclerView = 2131230832;
			
			public const int chatViewSendMessageButton = 2131230833;
			
			public const int checkbox = 2131230835;
			
			public const int checkListViewHeader = 2131230834;
			
			public const int checkpoint_streamer_image = 2131230836;
			
			public const int chronometer = 2131230837;
			
			public const int click_area_camera = 2131230838;
			
			public const int click_area_choice = 2131230839;
			
			public const int click_area_mic = 2131230840;
			
			public const int clip_horizontal = 2131230841;
			
			public const int clip_vertical = 2131230842;
			
			public const int close_button = 2131230843;
			
			public const int collapseActionView = 2131230844;
			
			public const int connection_status_container = 2131230848;
			
			public const int connection_status_left_hi_icon = 2131230849;
			
			public const int connection_status_right_hi_icon = 2131230850;
			
			public const int connectivity_header = 2131230851;
			
			public const int connectivity_tab = 2131230852;
			
			public const int connect_button = 2131230847;
			
			public const int consent_flow_force_launch_button = 2131230853;
			
			public const int consent_overview_header = 2131230854;
			
			public const int consent_overview_section_layout = 2131230855;
			
			public const int container = 2131230856;
			
			public const int content = 2131230857;
			
			public const int contentPanel = 2131230858;
			
			public const int con_left_Hi = 2131230845;
			
			public const int con_right_Hi = 2131230846;
			
			public const int coordinator = 2131230859;
			
			public const int crcLeftHI = 2131230860;
			
			public const int crcRightHI = 2131230861;
			
			public const int crcValidLeft = 2131230862;
			
			public const int crcValidRight = 2131230863;
			
			public const int crc_data = 2131230864;
			
			public const int crc_heading = 2131230865;
			
			public const int CTRL = 2131230725;
			
			public const int custom = 2131230866;
			
			public const int customPanel = 2131230867;
			
			public const int custom_dialogs_icon = 2131230874;
			
			public const int custom_dialog_buttons_container = 2131230868;
			
			public const int custom_dialog_buttons_container_top_border = 2131230869;
			
			public const int custom_dialog_close_icon = 2131230870;
			
			public const int custom_dialog_message = 2131230871;
			
			public const int custom_dialog_spinner = 2131230872;
			
			public const int custom_dialog_title = 2131230873;
			
			public const int dark = 2131230875;
			
			public const int decor_content_parent = 2131230876;
			
			public const int default_activity_button = 2131230877;
			
			public const int delete_all_button = 2131230878;
			
			public const int demo_button = 2131230879;
			
			public const int design_bottom_sheet = 2131230880;
			
			public const int design_menu_item_action_area = 2131230881;
			
			public const int design_menu_item_action_area_stub = 2131230882;
			
			public const int design_menu_item_text = 2131230883;
			
			public const int design_navigation_view = 2131230884;
			
			public const int dialogInfoLabel = 2131230885;
			
			public const int dialogll = 2131230886;
			
			public const int dimensions = 2131230887;
			
			public const int direct = 2131230888;
			
			public const int disableHome = 2131230889;
			
			public const int dlg = 2131230890;
			
			public const int dlgrl = 2131230891;
			
			public const int e2e = 2131230892;
			
			public const int e2e_text = 2131230893;
			
			public const int e2e_togglebutton = 2131230894;
			
			public const int edit_program_layout = 2131230895;
			
			public const int edit_query = 2131230896;
			
			public const int end = 2131230897;
			
			public const int endCallBtn = 2131230898;
			
			public const int end_padder = 2131230899;
			
			public const int enterAlways = 2131230900;
			
			public const int enterAlwaysCollapsed = 2131230901;
			
			public const int entry_flow_alert_label = 2131230902;
			
			public const int entry_flow_bottom_image = 2131230903;
			
			public const int entry_flow_button = 2131230904;
			
			public const int entry_flow_completed_text = 2131230905;
			
			public const int entry_flow_completed_togglebutton = 2131230906;
			
			public const int entry_flow_connecting_progress = 2131230907;
			
			public const int entry_flow_connecting_status = 2131230908;
			
			public const int entry_flow_connection_progress_text = 2131230909;
			
			public const int entry_flow_content_image = 2131230910;
			
			public const int entry_flow_content_spinner = 2131230911;
			
			public const int entry_flow_done_container = 2131230912;
			
			public const int entry_flow_done_description = 2131230913;
			
			public const int entry_flow_done_progress = 2131230914;
			
			public const int entry_flow_done_progress_text = 2131230915;
			
			public const int entry_flow_done_status = 2131230916;
			
			public const int entry_flow_force_launch_button = 2131230917;
			
			public const int entry_flow_inner_container = 2131230918;
			
			public const int entry_flow_label = 2131230919;
			
			public const int entry_flow_outer_container = 2131230920;
			
			public const int entry_flow_prepare_battery_ok_indicator = 2131230921;
			
			public const int entry_flow_prepare_bluetooth_indicator = 2131230922;
			
			public const int entry_flow_prepare_check_title = 2131230923;
			
			public const int entry_flow_prepare_connection_status = 2131230924;
			
			public const int entry_flow_prepare_container = 2131230925;
			
			public const int entry_flow_prepare_description = 2131230926;
			
			public const int entry_flow_prepare_hi_status_indicator = 2131230927;
			
			public const int entry_flow_title = 2131230928;
			
			public const int error = 2131230929;
			
			public const int errorMessageLabel = 2131230930;
			
			public const int exitUntilCollapsed = 2131230931;
			
			public const int expanded_menu = 2131230933;
			
			public const int expand_activities_button = 2131230932;
			
			public const int favorite_details_container = 2131230934;
			
			public const int favorite_details_content_container = 2131230935;
			
			public const int favorite_details_footer = 2131230936;
			
			public const int favorite_details_header = 2131230937;
			
			public const int favorite_details_location = 2131230938;
			
			public const int favorite_details_location_connection_container = 2131230939;
			
			public const int favorite_details_location_connection_header = 2131230940;
			
			public const int favorite_details_location_connection_settings_button = 2131230941;
			
			public const int favorite_details_location_connection_text = 2131230942;
			
			public const int favorite_details_location_map_segmented_controller = 2131230943;
			
			public const int favorite_details_rename = 2131230944;
			
			public const int favorite_details_section_header_background = 2131230945;
			
			public const int favorite_details_section_header_expand_arrow = 2131230946;
			
			public const int favorite_details_section_header_icon = 2131230947;
			
			public const int favorite_details_section_header_title = 2131230948;
			
			public const int favorite_details_summary_based_on_icon = 2131230949;
			
			public const int favorite_details_summary_based_on_section_include = 2131230950;
			
			public const int favorite_details_summary_based_on_title = 2131230951;
			
			public const int favorite_details_summary_container = 2131230952;
			
			public const int favorite_details_summary_gain_view = 2131230953;
			
			public const int favorite_details_summary_smartbuttons_section = 2131230954;
			
			public const int favorite_details_summary_smartbuttons_title = 2131230955;
			
			public const int favorite_details_summary_smartbuttons_view = 2131230956;
			
			public const int favorite_details_summary_smartbuttons_viewstub = 2131230957;
			
			public const int favorite_details_summary_soundenhancer_view = 2131230961;
			
			public const int favorite_details_summary_sound_enhancer_section = 2131230958;
			
			public const int favorite_details_summary_sound_enhancer_section_viewstub = 2131230959;
			
			public const int favorite_details_summary_sound_enhancer_title = 2131230960;
			
			public const int favorite_details_summary_top_border = 2131230962;
			
			public const int favorite_details_summary_tsg_view = 2131230963;
			
			public const int favorite_details_summary_volume_header = 2131230964;
			
			public const int favorite_details_summary_volume_hearing_aid = 2131230965;
			
			public const int favorite_details_summary_volume_section = 2131230966;
			
			public const int favorite_details_summary_volume_streamer = 2131230967;
			
			public const int favorite_gain_sliders_layout = 2131230968;
			
			public const int favorite_gain_title = 2131230969;
			
			public const int favorite_label_value_control = 2131230970;
			
			public const int favorite_volume_side_label = 2131230971;
			
			public const int fill = 2131230972;
			
			public const int filled = 2131230975;
			
			public const int fill_horizontal = 2131230973;
			
			public const int fill_vertical = 2131230974;
			
			public const int finder_view = 2131230976;
			
			public const int finetune_animation_frame = 2131230977;
			
			public const int finetune_bass_middle_treble_host = 2131230978;
			
			public const int finetune_button = 2131230979;
			
			public const int finetune_footer = 2131230980;
			
			public const int finetune_header = 2131230981;
			
			public const int finetune_page_content = 2131230982;
			
			public const int finetune_root_layout = 2131230983;
			
			public const int finetune_tabpane = 2131230984;
			
			public const int finetune_tsg_amplitude_modulation = 2131230985;
			
			public const int finetune_tsg_amplitude_modulation_label = 2131230986;
			
			public const int finetune_tsg_natural_sounds = 2131230987;
			
			public const int finetune_tsg_natural_sounds_label = 2131230988;
			
			public const int finetune_tsg_not_available = 2131230989;
			
			public const int finetune_tsg_pitch = 2131230990;
			
			public const int finetune_tsg_pitch_label = 2131230991;
			
			public const int finetune_tsg_volumes = 2131230992;
			
			public const int finetune_tsg_white_noise = 2131230993;
			
			public const int @fixed = 2131230994;
			
			public const int forever = 2131230995;
			
			public const int fragment = 2131230996;
			
			public const int fragmentContainer = 2131230997;
			
			public const int frame = 2131230998;
			
			public const int FrameCenter = 2131230727;
			
			public const int FrameLeft = 2131230728;
			
			public const int FrameRight = 2131230729;
			
			public const int frameTop = 2131230999;
			
			public const int fromHcpMessageContainer = 2131231000;
			
			public const int fromHcpMessageTail = 2131231001;
			
			public const int fromMeMessageContainer = 2131231002;
			
			public const int fromMeMessageTail = 2131231003;
			
			public const int FUNCTION = 2131230726;
			
			public const int fwVersion = 2131231004;
			
			public const int fwVersions = 2131231005;
			
			public const int general_error_body1 = 2131231006;
			
			public const int general_error_body2 = 2131231007;
			
			public const int general_error_guideline = 2131231008;
			
			public const int general_error_header1 = 2131231009;
			
			public const int general_error_image = 2131231010;
			
			public const int ghost_view = 2131231011;
			
			public const int gone = 2131231013;
			
			public const int goToBluetoothSettingsButton = 2131231012;
			
			public const int group_divider = 2131231014;
			
			public const int guideline = 2131231015;
			
			public const int guideline_end = 2131231016;
			
			public const int guideline_start = 2131231017;
			
			public const int header = 2131231018;
			
			public const int header_text = 2131231019;
			
			public const int header_title = 2131231020;
			
			public const int hearingaid = 2131231021;
			
			public const int help_background = 2131231022;
			
			public const int help_footer = 2131231023;
			
			public const int help_header = 2131231024;
			
			public const int help_image_video_box = 2131231025;
			
			public const int help_message = 2131231026;
			
			public const int help_text_box = 2131231027;
			
			public const int help_title = 2131231028;
			
			public const int hiNameTV = 2131231029;
			
			public const int hi_question = 2131231030;
			
			public const int home = 2131231031;
			
			public const int homeAsUp = 2131231032;
			
			public const int home_mute_icon = 2131231033;
			
			public const int home_tab = 2131231034;
			
			public const int hybrid = 2131231035;
			
			public const int icon = 2131231036;
			
			public const int icon_group = 2131231037;
			
			public const int icon_only = 2131231038;
			
			public const int ifRoom = 2131231039;
			
			public const int image = 2131231040;
			
			public const int imageBluetooth = 2131231042;
			
			public const int imageBrand = 2131231043;
			
			public const int imageBTSign = 2131231041;
			
			public const int imageConnection = 2131231044;
			
			public const int imageHi = 2131231045;
			
			public const int imageLogo = 2131231046;
			
			public const int imageMobile = 2131231047;
			
			public const int imageMobilePhone = 2131231048;
			
			public const int imagePerson = 2131231049;
			
			public const int imagePersonCheck = 2131231050;
			
			public const int imagePhone = 2131231051;
			
			public const int imageProblem = 2131231052;
			
			public const int imageView = 2131231053;
			
			public const int imageView1 = 2131231054;
			
			public const int imageView2 = 2131231055;
			
			public const int imageView3 = 2131231056;
			
			public const int imageView4 = 2131231057;
			
			public const int imageView5 = 2131231058;
			
			public const int imageView6 = 2131231059;
			
			public const int image_choice = 2131231060;
			
			public const int image_ctrl = 2131231061;
			
			public const int image_success = 2131231062;
			
			public const int include_happy = 2131231063;
			
			public const int include_neutral = 2131231064;
			
			public const int include_sad = 2131231065;
			
			public const int indicator_seperator = 2131231066;
			
			public const int indicator_state = 2131231067;
			
			public const int indicator_title = 2131231068;
			
			public const int info = 2131231069;
			
			public const int installingProgressBar = 2131231070;
			
			public const int installingProgressBarContainer = 2131231071;
			
			public const int installingProgressBarResultContainer = 2131231072;
			
			public const int installingProgressBarResultImage = 2131231073;
			
			public const int installingProgressBarResultText = 2131231074;
			
			public const int installingProgressStatusTextView = 2131231075;
			
			public const int invisible = 2131231076;
			
			public const int italic = 2131231077;
			
			public const int item_background = 2131231078;
			
			public const int item_top = 2131231079;
			
			public const int item_touch_helper_previous_elevation = 2131231080;
			
			public const int labeled = 2131231085;
			
			public const int largeLabel = 2131231086;
			
			public const int lbl_from_name = 2131231087;
			
			public const int lbl_title = 2131231088;
			
			public const int learning_list = 2131231093;
			
			public const int learn_image = 2131231089;
			
			public const int learn_parent = 2131231090;
			
			public const int learn_splitter = 2131231091;
			
			public const int learn_text = 2131231092;
			
			public const int left = 2131231094;
			
			public const int leftBattery = 2131231095;
			
			public const int leftChargingIndicator = 2131231096;
			
			public const int leftFWVersion = 2131231097;
			
			public const int leftFWVersionValue = 2131231098;
			
			public const int leftHearingInstrumentImage = 2131231099;
			
			public const int leftHearingInstrumentImageDummy = 2131231100;
			
			public const int leftHi = 2131231101;
			
			public const int leftHiTV = 2131231102;
			
			public const int leftHiTVBottom = 2131231103;
			
			public const int leftRFUCertificateValue = 2131231104;
			
			public const int leftRFUPackageValue = 2131231105;
			
			public const int leftRie = 2131231106;
			
			public const int leftStreamerTV = 2131231107;
			
			public const int left_alert_streamer = 2131231108;
			
			public const int left_rfuCertificate = 2131231109;
			
			public const int left_streamer_connection = 2131231110;
			
			public const int legal_header = 2131231111;
			
			public const int legal_section_layout = 2131231112;
			
			public const int light = 2131231113;
			
			public const int line1 = 2131231114;
			
			public const int line3 = 2131231115;
			
			public const int linkToWebsite = 2131231116;
			
			public const int list = 2131231117;
			
			public const int listMode = 2131231118;
			
			public const int list_item = 2131231119;
			
			public const int liveSupportActivityContainer = 2131231120;
			
			public const int live_assistance_checklist_battery_check = 2131231121;
			
			public const int live_assistance_checklist_battery_low = 2131231122;
			
			public const int live_assistance_checklist_body = 2131231123;
			
			public const int live_assistance_checklist_bottom_text = 2131231124;
			
			public const int live_assistance_checklist_camera = 2131231125;
			
			public const int live_assistance_checklist_camera_check = 2131231126;
			
			public const int live_assistance_checklist_camera_status = 2131231127;
			
			public const int live_assistance_checklist_header = 2131231128;
			
			public const int live_assistance_checklist_hearingiads_check = 2131231129;
			
			public const int live_assistance_checklist_hi_battery = 2131231130;
			
			public const int live_assistance_checklist_hi_battery_status = 2131231131;
			
			public const int live_assistance_checklist_hi_connection = 2131231132;
			
			public const int live_assistance_checklist_hi_connection_status = 2131231133;
			
			public const int live_assistance_checklist_hi_status = 2131231134;
			
			public const int live_assistance_checklist_internet = 2131231135;
			
			public const int live_assistance_checklist_internet_check = 2131231136;
			
			public const int live_assistance_checklist_internet_status = 2131231137;
			
			public const int live_assistance_checklist_microphone = 2131231138;
			
			public const int live_assistance_checklist_microphone_check = 2131231139;
			
			public const int live_assistance_checklist_microphone_status = 2131231140;
			
			public const int live_assistance_checklist_mobile_battery = 2131231141;
			
			public const int live_assistance_checklist_mobile_camera = 2131231142;
			
			public const int live_assistance_checklist_mobile_check = 2131231143;
			
			public const int live_assistance_checklist_mobile_internet = 2131231144;
			
			public const int live_assistance_checklist_mobile_microphone = 2131231145;
			
			public const int live_assistance_checklist_mobile_unit = 2131231146;
			
			public const int live_assistance_checklist_mobile_unit_battery_status = 2131231147;
			
			public const int llayCenterView = 2131231148;
			
			public const int llayCloudConsentBlock = 2131231149;
			
			public const int llayCloudConsentOriginBlock = 2131231150;
			
			public const int llayCloudRFTBlock = 2131231151;
			
			public const int llayCloudRfuBlock = 2131231152;
			
			public const int lLayHiValues = 2131231081;
			
			public const int lLayLABlock = 2131231082;
			
			public const int lLayoutPoint1 = 2131231083;
			
			public const int lLayoutPoint2 = 2131231084;
			
			public const int local_video_container = 2131231153;
			
			public const int local_video_overlay = 2131231154;
			
			public const int local_video_view_container = 2131231155;
			
			public const int location_address = 2131231157;
			
			public const int location_address_conatiner = 2131231158;
			
			public const int location_add_helper_text = 2131231156;
			
			public const int location_helper_arrow = 2131231159;
			
			public const int location_helper_bg = 2131231160;
			
			public const int location_helper_text = 2131231161;
			
			public const int location_rel_container = 2131231162;
			
			public const int location_scroll_container = 2131231163;
			
			public const int location_switch = 2131231164;
			
			public const int location_toggle_text = 2131231165;
			
			public const int main_layout = 2131231166;
			
			public const int main_menu_bar = 2131231167;
			
			public const int main_viewpager = 2131231168;
			
			public const int map = 2131231169;
			
			public const int map_fragment_container = 2131231170;
			
			public const int masked = 2131231171;
			
			public const int media_actions = 2131231172;
			
			public const int menu_bar_fragment = 2131231173;
			
			public const int menu_item_icon = 2131231174;
			
			public const int menu_item_spinner = 2131231175;
			
			public const int menu_item_switch = 2131231176;
			
			public const int menu_layout = 2131231177;
			
			public const int message = 2131231178;
			
			public const int META = 2131230730;
			
			public const int microphoneBtn = 2131231179;
			
			public const int middle = 2131231180;
			
			public const int mini = 2131231181;
			
			public const int more_header = 2131231182;
			
			public const int more_section_layout = 2131231183;
			
			public const int more_tab = 2131231184;
			
			public const int mtrl_child_content_container = 2131231185;
			
			public const int mtrl_internal_children_alpha_tag = 2131231186;
			
			public const int multiply = 2131231187;
			
			public const int MuteImageView_bottom = 2131230731;
			
			public const int MuteImageView_top = 2131230732;
			
			public const int MvvmCrossTagId = 2131230733;
			
			public const int MvxBindingTagUnique = 2131230734;
			
			public const int navigation_header_container = 2131231188;
			
			public const int never = 2131231189;
			
			public const int NoBlueTooth = 2131230735;
			
			public const int noise_slider = 2131231204;
			
			public const int none = 2131231205;
			
			public const int NoPaired = 2131230736;
			
			public const int normal = 2131231206;
			
			public const int notification_background = 2131231207;
			
			public const int notification_main_column = 2131231208;
			
			public const int notification_main_column_container = 2131231209;
			
			public const int no_his_found_body = 2131231190;
			
			public const int no_his_found_bottom_guideline = 2131231191;
			
			public const int no_his_found_step1_circle = 2131231192;
			
			public const int no_his_found_step1_text = 2131231193;
			
			public const int no_his_found_step2_circle = 2131231194;
			
			public const int no_his_found_step2_text = 2131231195;
			
			public const int no_his_found_step3_circle = 2131231196;
			
			public const int no_his_found_step3_text = 2131231197;
			
			public const int no_his_found_title = 2131231198;
			
			public const int no_his_found_title_layout = 2131231199;
			
			public const int no_his_found_top_guideline = 2131231200;
			
			public const int no_his_found_try_again_button = 2131231201;
			
			public const int no_his_found_video = 2131231202;
			
			public const int no_his_found_video_layout = 2131231203;
			
			public const int nudge_header = 2131231210;
			
			public const int nudge_section_layout = 2131231211;
			
			public const int nudging_accelerated_text = 2131231212;
			
			public const int nudging_accelerated_togglebutton = 2131231213;
			
			public const int nudging_demo_text = 2131231214;
			
			public const int nudging_demo_togglebutton = 2131231215;
			
			public const int nudging_restart_text = 2131231216;
			
			public const int nudging_restart_togglebutton = 2131231217;
			
			public const int number1 = 2131231218;
			
			public const int number1Detail = 2131231219;
			
			public const int number2 = 2131231220;
			
			public const int number2Detail = 2131231221;
			
			public const int outline = 2131231222;
			
			public const int packed = 2131231223;
			
			public const int page_control_frame_id = 2131231224;
			
			public const int page_control_more_frame_id = 2131231225;
			
			public const int page_control_personal_frame_id = 2131231226;
			
			public const int Paired = 2131230737;
			
			public const int pairing_flow_container = 2131231227;
			
			public const int pairing_flow_prepare_CheckListItem1 = 2131231228;
			
			public const int pairing_flow_prepare_CheckListItem2 = 2131231229;
			
			public const int pairing_flow_prepare_CheckListItem3 = 2131231230;
			
			public const int pairing_flow_prepare_CheckListItem4 = 2131231231;
			
			public const int pairing_flow_prepare_description = 2131231232;
			
			public const int paragraph1 = 2131231233;
			
			public const int paragraph1IncompatibleCase = 2131231234;
			
			public const int paragraph1SuccessCase = 2131231235;
			
			public const int paragraph2 = 2131231236;
			
			public const int paragraph2IncompatibleCase = 2131231237;
			
			public const int paragraph2SuccessCase = 2131231238;
			
			public const int paragraph3IncompatibleCase = 2131231239;
			
			public const int parallax = 2131231240;
			
			public const int parent = 2131231241;
			
			public const int parentPanel = 2131231242;
			
			public const int parent_matrix = 2131231243;
			
			public const int parent_view = 2131231244;
			
			public const int percent = 2131231245;
			
			public const int personal_header = 2131231246;
			
			public const int personal_section_layout = 2131231247;
			
			public const int personal_tab = 2131231248;
			
			public const int pin = 2131231249;
			
			public const int placeholder_fitting_rating = 2131231250;
			
			public const int play_button_bottom = 2131231251;
			
			public const int play_button_top = 2131231252;
			
			public const int pns_handle = 2131231253;
			
			public const int preset_item_icon = 2131231254;
			
			public const int preset_item_side_label = 2131231255;
			
			public const int preset_item_title = 2131231256;
			
			public const int preset_item_tsg_icon = 2131231257;
			
			public const int preset_rename_base_icon = 2131231258;
			
			public const int preset_rename_center_icon = 2131231259;
			
			public const int preset_rename_clear_text_icon = 2131231260;
			
			public const int preset_rename_container = 2131231261;
			
			public const int preset_rename_content = 2131231262;
			
			public const int preset_rename_edit_text = 2131231263;
			
			public const int preset_rename_input_layout = 2131231264;
			
			public const int program_overview_drag_button = 2131231265;
			
			public const int program_overview_recyclerview = 2131231266;
			
			public const int program_overview_section_header = 2131231267;
			
			public const int progress = 2131231268;
			
			public const int progressBar = 2131231269;
			
			public const int progress_circular = 2131231270;
			
			public const int progress_horizontal = 2131231271;
			
			public const int radio = 2131231272;
			
			public const int reboot_title = 2131231273;
			
			public const int reboot_title_container = 2131231274;
			
			public const int remote_video_view_container = 2131231275;
			
			public const int rename_preset_error_text = 2131231276;
			
			public const int rename_program_header = 2131231277;
			
			public const int rename_program_header_icon_test = 2131231278;
			
			public const int rename_program_section_header_title = 2131231279;
			
			public const int rftPackageDetailsForDebuggingPurposeTitleViewHolderText = 2131231280;
			
			public const int rftPackageDetailsForDebuggingPurposeValueViewHolderText = 2131231281;
			
			public const int rftPackageDetailsForDebuggingPurposeViewDataRecyclerView = 2131231282;
			
			public const int rft_package_button = 2131231283;
			
			public const int rft_package_delete_button = 2131231284;
			
			public const int rft_package_delete_divider = 2131231285;
			
			public const int rft_package_hide_button = 2131231286;
			
			public const int rft_package_icon = 2131231287;
			
			public const int rft_package_status_text = 2131231288;
			
			public const int rft_package_time_stamp = 2131231289;
			
			public const int rft_package_title = 2131231290;
			
			public const int rfuCertificate = 2131231291;
			
			public const int rfuCertificateValue = 2131231292;
			
			public const int rfuData = 2131231293;
			
			public const int rfuData_heading = 2131231294;
			
			public const int rfuPackage = 2131231295;
			
			public const int rfuPackageRight = 2131231296;
			
			public const int rfuPackageValue = 2131231297;
			
			public const int rfx_before_install_error = 2131231298;
			
			public const int rfx_before_install_progress = 2131231299;
			
			public const int right = 2131231300;
			
			public const int rightBattery = 2131231301;
			
			public const int rightChargingIndicator = 2131231302;
			
			public const int rightFWVersion = 2131231303;
			
			public const int rightFWVersionValue = 2131231304;
			
			public const int rightHearingInstrumentImage = 2131231305;
			
			public const int rightHearingInstrumentImageDummy = 2131231306;
			
			public const int rightHi = 2131231307;
			
			public const int rightHiTV = 2131231308;
			
			public const int rightHiTVBottom = 2131231309;
			
			public const int rightRFUCertificateValue = 2131231310;
			
			public const int rightRFUPackageValue = 2131231311;
			
			public const int rightRie = 2131231312;
			
			public const int rightStreamerTV = 2131231313;
			
			public const int right_alert_streamer = 2131231314;
			
			public const int right_icon = 2131231315;
			
			public const int right_side = 2131231316;
			
			public const int right_streamer_connection = 2131231317;
			
			public const int ros_listview = 2131231318;
			
			public const int ros_notification = 2131231319;
			
			public const int ros_option_active = 2131231320;
			
			public const int ros_option_closed = 2131231321;
			
			public const int ros_option_no_radiobutton = 2131231322;
			
			public const int ros_option_yes_radiobutton = 2131231323;
			
			public const int ros_selectable_icon = 2131231326;
			
			public const int ros_select_no_text = 2131231324;
			
			public const int ros_select_yes_text = 2131231325;
			
			public const int ros_view_option_selector = 2131231327;
			
			public const int satellite = 2131231328;
			
			public const int save_image_matrix = 2131231329;
			
			public const int save_non_transition_alpha = 2131231330;
			
			public const int save_scale_type = 2131231331;
			
			public const int screen = 2131231332;
			
			public const int scroll = 2131231333;
			
			public const int scrollable = 2131231338;
			
			public const int scrollIndicatorDown = 2131231334;
			
			public const int scrollIndicatorUp = 2131231335;
			
			public const int scrollView = 2131231336;
			
			public const int scrollView1 = 2131231337;
			
			public const int search_badge = 2131231339;
			
			public const int search_bar = 2131231340;
			
			public const int search_button = 2131231341;
			
			public const int search_close_btn = 2131231342;
			
			public const int search_edit_frame = 2131231343;
			
			public const int search_go_btn = 2131231344;
			
			public const int search_mag_icon = 2131231345;
			
			public const int search_plate = 2131231346;
			
			public const int search_src_text = 2131231347;
			
			public const int search_voice_btn = 2131231348;
			
			public const int seekBar_bottom = 2131231349;
			
			public const int seekBar_top = 2131231350;
			
			public const int selected = 2131231352;
			
			public const int select_dialog_listview = 2131231351;
			
			public const int session_ended_footer = 2131231353;
			
			public const int session_ended_guideline = 2131231354;
			
			public const int session_ended_image = 2131231355;
			
			public const int session_ended_text = 2131231356;
			
			public const int settings_layout = 2131231357;
			
			public const int settings_nudging_accelerated = 2131231358;
			
			public const int settings_nudging_demo = 2131231359;
			
			public const int settings_nudging_restart = 2131231360;
			
			public const int SHIFT = 2131230738;
			
			public const int shortcut = 2131231361;
			
			public const int showCustom = 2131231362;
			
			public const int showHome = 2131231363;
			
			public const int showTitle = 2131231364;
			
			public const int Side_bottom = 2131230740;
			
			public const int Side_top = 2131230741;
			
			public const int SliderContainer = 2131230742;
			
			public const int SliderNameType_bottom = 2131230743;
			
			public const int SliderNameType_top = 2131230744;
			
			public const int slider_container = 2131231365;
			
			public const int slider_hi = 2131231366;
			
			public const int slider_vol = 2131231367;
			
			public const int smallLabel = 2131231368;
			
			public const int snackbar_action = 2131231369;
			
			public const int snackbar_text = 2131231370;
			
			public const int snap = 2131231371;
			
			public const int snapMargins = 2131231372;
			
			public const int spacer = 2131231373;
			
			public const int speech_slider = 2131231374;
			
			public const int spinner_upload = 2131231375;
			
			public const int split = 2131231376;
			
			public const int SplitImageView_bottom = 2131230745;
			
			public const int SplitImageView_top = 2131230746;
			
			public const int split_action_bar = 2131231377;
			
			public const int spread = 2131231378;
			
			public const int spread_inside = 2131231379;
			
			public const int src_atop = 2131231380;
			
			public const int src_in = 2131231381;
			
			public const int src_over = 2131231382;
			
			public const int standard = 2131231383;
			
			public const int start = 2131231384;
			
			public const int status_bar_latest_event_content = 2131231385;
			
			public const int streamer = 2131231386;
			
			public const int streamerLeft = 2131231387;
			
			public const int streamerRight = 2131231388;
			
			public const int stretch = 2131231389;
			
			public const int stubStreamers = 2131231390;
			
			public const int stubStreamersTwo = 2131231391;
			
			public const int submenuarrow = 2131231394;
			
			public const int submit_area = 2131231395;
			
			public const int subTree = 2131231392;
			
			public const int subTreeTwo = 2131231393;
			
			public const int SYM = 2131230739;
			
			public const int t7_action_section_header = 2131231396;
			
			public const int t7_apply_button = 2131231397;
			
			public const int t7_header = 2131231398;
			
			public const int t7_left_device_name = 2131231399;
			
			public const int t7_left_firmware = 2131231400;
			
			public const int t7_left_private_label_id = 2131231401;
			
			public const int t7_left_section_header = 2131231402;
			
			public const int t7_read_hi_button = 2131231403;
			
			public const int t7_reset_values_button = 2131231404;
			
			public const int t7_right_device_name = 2131231405;
			
			public const int t7_right_firmware = 2131231406;
			
			public const int t7_right_private_label_id = 2131231407;
			
			public const int t7_right_section_header = 2131231408;
			
			public const int t7_segment0_button = 2131231409;
			
			public const int t7_segment1_button = 2131231410;
			
			public const int tabMode = 2131231423;
			
			public const int tag_transition_group = 2131231424;
			
			public const int tag_unhandled_key_event_manager = 2131231425;
			
			public const int tag_unhandled_key_listeners = 2131231426;
			
			public const int ta_api_key = 2131231411;
			
			public const int ta_caller_name = 2131231412;
			
			public const int ta_create_opentok_config = 2131231413;
			
			public const int ta_default_1 = 2131231414;
			
			public const int ta_default_2 = 2131231415;
			
			public const int ta_display_info = 2131231416;
			
			public const int ta_session_id = 2131231417;
			
			public const int ta_start_call = 2131231418;
			
			public const int ta_test_mode = 2131231419;
			
			public const int ta_test_mode_switch = 2131231420;
			
			public const int ta_test_mode_text = 2131231421;
			
			public const int ta_token_id = 2131231422;
			
			public const int terrain = 2131231427;
			
			public const int testpage1_hi_setting_section_header = 2131231429;
			
			public const int testpage2_header = 2131231430;
			
			public const int testpage3_header = 2131231431;
			
			public const int testpage5_header = 2131231432;
			
			public const int testpage6_header = 2131231433;
			
			public const int testpage_dots = 2131231434;
			
			public const int testpage_hi_setting_sections = 2131231435;
			
			public const int testpage_programs = 2131231436;
			
			public const int testpage_programs_scroll = 2131231437;
			
			public const int testpage_viewpager = 2131231438;
			
			public const int test_pages_hi_settings_name = 2131231428;
			
			public const int text = 2131231439;
			
			public const int text2 = 2131231440;
			
			public const int textinput_counter = 2131231453;
			
			public const int textinput_error = 2131231454;
			
			public const int textinput_helper_text = 2131231455;
			
			public const int textSpacerNoButtons = 2131231441;
			
			public const int textSpacerNoTitle = 2131231442;
			
			public const int textStart = 2131231443;
			
			public const int textview_message = 2131231456;
			
			public const int textview_title = 2131231457;
			
			public const int text_body = 2131231444;
			
			public const int text_body1 = 2131231445;
			
			public const int text_body2 = 2131231446;
			
			public const int text_choice = 2131231447;
			
			public const int text_container = 2131231448;
			
			public const int text_disclaimer = 2131231449;
			
			public const int text_header = 2131231450;
			
			public const int text_input_password_toggle = 2131231451;
			
			public const int text_question = 2131231452;
			
			public const int thumb_left = 2131231458;
			
			public const int thumb_middle = 2131231459;
			
			public const int thumb_right = 2131231460;
			
			public const int time = 2131231461;
			
			public const int title = 2131231462;
			
			public const int titleDividerNoCustom = 2131231463;
			
			public const int title_template = 2131231464;
			
			public const int top = 2131231465;
			
			public const int topPanel = 2131231466;
			
			public const int TopView = 2131230747;
			
			public const int top_carousel = 2131231467;
			
			public const int top_video_container = 2131231468;
			
			public const int touch_outside = 2131231469;
			
			public const int transition_current_scene = 2131231470;
			
			public const int transition_layout_save = 2131231471;
			
			public const int transition_position = 2131231472;
			
			public const int transition_scene_layoutid_cache = 2131231473;
			
			public const int transition_transform = 2131231474;
			
			public const int treble_middle_bass = 2131231475;
			
			public const int turn_on_button = 2131231476;
			
			public const int tvCloudValues = 2131231477;
			
			public const int tvConsentOriginValue = 2131231478;
			
			public const int tvConsentStatusValue = 2131231479;
			
			public const int tvHiValues = 2131231480;
			
			public const int tvLACloudValue = 2131231481;
			
			public const int tvLeftHi = 2131231482;
			
			public const int tvLeftHiRftCloudValue = 2131231483;
			
			public const int tvLeftHiRftValue = 2131231484;
			
			public const int tvLeftHiRfuValue = 2131231485;
			
			public const int tvRfuCloudValue = 2131231486;
			
			public const int tvRighHiRftValue = 2131231487;
			
			public const int tvRighHiRfuValue = 2131231488;
			
			public const int tvRightHi = 2131231489;
			
			public const int tvRightHiRftCloudValue = 2131231490;
			
			public const int uniform = 2131231491;
			
			public const int unlabeled = 2131231492;
			
			public const int up = 2131231493;
			
			public const int useLogo = 2131231494;
			
			public const int video_label_bottom = 2131231495;
			
			public const int video_label_top = 2131231496;
			
			public const int video_view = 2131231497;
			
			public const int video_view_bottom = 2131231498;
			
			public const int video_view_top = 2131231499;
			
			public const int view_offset_helper = 2131231500;
			
			public const int visible = 2131231501;
			
			public const int volume_bottom = 2131231502;
			
			public const int volume_default = 2131231503;
			
			public const int volume_indicator_bar = 2131231504;
			
			public const int volume_slider = 2131231505;
			
			public const int volume_slider_left = 2131231506;
			
			public const int volume_slider_right = 2131231507;
			
			public const int volume_thumb = 2131231508;
			
			public const int volume_thumb_innercircle = 2131231509;
			
			public const int volume_thumb_middlecircle = 2131231510;
			
			public const int volume_thumb_outercircle = 2131231511;
			
			public const int volume_top = 2131231512;
			
			public const int warning = 2131231513;
			
			public const int welcome_demo_button = 2131231514;
			
			public const int welcome_get_started_button = 2131231515;
			
			public const int welcome_splash = 2131231516;
			
			public const int welcome_splash_spinner = 2131231517;
			
			public const int wide = 2131231518;
			
			public const int wind_slider = 2131231519;
			
			public const int withText = 2131231520;
			
			public const int wizard_page_control_footer = 2131231521;
			
			public const int wizard_page_control_header = 2131231522;
			
			public const int wrap = 2131231523;
			
			public const int wrap_content = 2131231524;
		}
	}
}
#pragma warning restore 1591
