#pragma warning disable 1591

namespace Gandalf.Droid {
	
	
	/// <summary>
	///  Auto-generated class containing references to the application's UI and asset resources.
	/// </summary>
	public partial class Resource {
		
		public partial class Id {
			
			static Id() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public partial class Integer {
			
			public const int abc_config_activityDefaultDur = 2131296256;
			public const int abc_config_activityShortDur = 2131296257;
			public const int all_programs_number_of_programs_per_row = 2131296258;
			public const int app_bar_elevation_anim_duration = 2131296259;
			public const int bottom_sheet_slide_duration = 2131296260;
			public const int cancel_button_image_alpha = 2131296261;
			public const int card_offscreen_page_limit = 2131296262;
			public const int card_scroll_duration = 2131296263;
			public const int card_space_margin = 2131296264;
			public const int config_tooltipAnimTime = 2131296265;
			public const int design_snackbar_text_max_lines = 2131296266;
			public const int design_tab_indicator_anim_duration_ms = 2131296267;
			public const int google_play_services_version = 2131296268;
			public const int hide_password_duration = 2131296269;
			public const int ll_bad_network_upload_interval_seconds = 2131296270;
			public const int ll_decent_network_upload_interval_seconds = 2131296271;
			public const int ll_great_network_upload_interval_seconds = 2131296272;
			public const int ll_session_timeout_seconds = 2131296273;
			public const int ll_wifi_upload_interval_seconds = 2131296274;
			public const int mtrl_btn_anim_delay_ms = 2131296275;
			public const int mtrl_btn_anim_duration_ms = 2131296276;
			public const int mtrl_chip_anim_duration = 2131296277;
			public const int mtrl_tab_indicator_anim_duration_ms = 2131296278;
			public const int show_password_duration = 2131296279;
			public const int slider_favorite = 2131296282;
			public const int slider_soundenhancer = 2131296283;
			public const int slider_streamer = 2131296284;
			public const int slider_volume = 2131296285;
			public const int slide_in_anim_duration = 2131296280;
			public const int slide_out_anim_duration = 2131296281;
			public const int status_bar_notification_info_maxnum = 2131296286;
			
			static Integer() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Integer() {
			}
		}
		
		public partial class Interpolator {
			
			public const int mtrl_fast_out_linear_in = 2131361792;
			public const int mtrl_fast_out_slow_in = 2131361793;
			public const int mtrl_linear = 2131361794;
			public const int mtrl_linear_out_slow_in = 2131361795;
			
			static Interpolator() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Interpolator() {
			}
		}
		
		public partial class Layout {
			
			public const int abc_action_bar_title_item = 2131427328;
			public const int abc_action_bar_up_container = 2131427329;
			public const int abc_action_menu_item_layout = 2131427330;
			public const int abc_action_menu_layout = 2131427331;
			public const int abc_action_mode_bar = 2131427332;
			public const int abc_action_mode_close_item_material = 2131427333;
			public const int abc_activity_chooser_view = 2131427334;
			public const int abc_activity_chooser_view_list_item = 2131427335;
			public const int abc_alert_dialog_button_bar_material = 2131427336;
			public const int abc_alert_dialog_material = 2131427337;
			public const int abc_alert_dialog_title_material = 2131427338;
			public const int abc_cascading_menu_item_layout = 2131427339;
			public const int abc_dialog_title_material = 2131427340;
			public const int abc_expanded_menu_layout = 2131427341;
			public const int abc_list_menu_item_checkbox = 2131427342;
			public const int abc_list_menu_item_icon = 2131427343;
			public const int abc_list_menu_item_layout = 2131427344;
			public const int abc_list_menu_item_radio = 2131427345;
			public const int abc_popup_menu_header_item_layout = 2131427346;
			public const int abc_popup_menu_item_layout = 2131427347;
			public const int abc_screen_content_include = 2131427348;
			public const int abc_screen_simple = 2131427349;
			public const int abc_screen_simple_overlay_action_mode = 2131427350;
			public const int abc_screen_toolbar = 2131427351;
			public const int abc_search_dropdown_item_icons_2line = 2131427352;
			public const int abc_search_view = 2131427353;
			public const int abc_select_dialog_material = 2131427354;
			public const int abc_tooltip = 2131427355;
			public const int base_permission_view = 2131427356;
			public const int browser_actions_context_menu_page = 2131427357;
			public const int browser_actions_context_menu_row = 2131427358;
			public const int card_container = 2131427359;
			public const int cloud_settings_list_item = 2131427360;
			public const int connection_streamer = 2131427361;
			public const int connection_streamers_2 = 2131427362;
			public const int connectivity_fragment = 2131427363;
			public const int consent_legal_main_layout = 2131427364;
			public const int consent_overview_main_layout = 2131427365;
			public const int control_connection_status = 2131427366;
			public const int control_display = 2131427367;
			public const int control_indicator_label = 2131427368;
			public const int default_gn_dialog = 2131427369;
			public const int design_bottom_navigation_item = 2131427370;
			public const int design_bottom_sheet_dialog = 2131427371;
			public const int design_layout_snackbar = 2131427372;
			public const int design_layout_snackbar_include = 2131427373;
			public const int design_layout_tab_icon = 2131427374;
			public const int design_layout_tab_text = 2131427375;
			public const int design_menu_item_action_area = 2131427376;
			public const int design_navigation_item = 2131427377;
			public const int design_navigation_item_header = 2131427378;
			public const int design_navigation_item_separator = 2131427379;
			public const int design_navigation_item_subheader = 2131427380;
			public const int design_navigation_menu = 2131427381;
			public const int design_navigation_menu_item = 2131427382;
			public const int design_text_input_password_icon = 2131427383;
			public const int edit_program_layout = 2131427384;
			public const int entry_flow_compatibility_layout = 2131427385;
			public const int entry_flow_connecting_layout = 2131427386;
			public const int entry_flow_done_layout = 2131427387;
			public const int entry_flow_no_his_found_layout = 2131427388;
			public const int entry_flow_prepare_layout = 2131427389;
			public const int entry_flow_reboot_instructions_layout = 2131427390;
			public const int entry_flow_reboot_layout = 2131427391;
			public const int entry_flow_reboot_video_instructions_layout = 2131427392;
			public const int favorite_details_layout = 2131427393;
			public const int favorite_details_section_header = 2131427394;
			public const int favorite_details_section_layout = 2131427395;
			public const int favorite_details_section_location = 2131427396;
			public const int favorite_details_section_rename = 2131427397;
			public const int favorite_details_section_summary = 2131427398;
			public const int favorite_details_summary_based_on_section = 2131427399;
			public const int favorite_details_summary_gain_item = 2131427400;
			public const int favorite_details_summary_smartbuttons = 2131427402;
			public const int favorite_details_summary_smartbutton_item = 2131427401;
			public const int favorite_details_summary_sound_enhancer_section = 2131427403;
			public const int favorite_details_summary_volume_section = 2131427404;
			public const int finder = 2131427405;
			public const int finetune_main = 2131427406;
			public const int finetune_sound_enhancer = 2131427407;
			public const int finetune_tsg = 2131427408;
			public const int fitting_rating_activity = 2131427409;
			public const int fragment_asha_guide_failure_case = 2131427410;
			public const int fragment_asha_guide_incompatible_case = 2131427411;
			public const int fragment_asha_guide_success_case = 2131427412;
			public const int fragment_fitting_rating_error = 2131427413;
			public const int fragment_fitting_rating_satisfaction = 2131427414;
			public const int fragment_fitting_rating_success = 2131427415;
			public const int fragment_fitting_rating_upload = 2131427416;
			public const int general_error_layout = 2131427417;
			public const int gn_dialog = 2131427418;
			public const int gn_dialog_button = 2131427419;
			public const int help_activity = 2131427420;
			public const int item_fitting_rating_satisfaction = 2131427421;
			public const int item_help = 2131427422;
			public const int item_progress = 2131427423;
			public const int item_rating_choice = 2131427424;
			public const int learning = 2131427425;
			public const int learning_item = 2131427426;
			public const int live_support_activity = 2131427427;
			public const int live_support_call_activity = 2131427428;
			public const int live_support_chat_activity = 2131427429;
			public const int live_support_chat_view_from_hcp_message_viewholder = 2131427430;
			public const int live_support_chat_view_from_me_message_viewholder = 2131427431;
			public const int live_support_checklist_activity = 2131427432;
			public const int main_activity = 2131427433;
			public const int menu_header_item = 2131427434;
			public const int menu_layout = 2131427435;
			public const int menu_progress_item = 2131427436;
			public const int menu_simple_item = 2131427437;
			public const int menu_switch_item = 2131427438;
			public const int more_layout = 2131427439;
			public const int more_main_layout = 2131427440;
			public const int more_support_layout = 2131427441;
			public const int more_terms_layout = 2131427442;
			public const int mtrl_layout_snackbar = 2131427443;
			public const int mtrl_layout_snackbar_include = 2131427444;
			public const int notification_action = 2131427445;
			public const int notification_action_tombstone = 2131427446;
			public const int notification_media_action = 2131427447;
			public const int notification_media_cancel_action = 2131427448;
			public const int notification_template_big_media = 2131427449;
			public const int notification_template_big_media_custom = 2131427450;
			public const int notification_template_big_media_narrow = 2131427451;
			public const int notification_template_big_media_narrow_custom = 2131427452;
			public const int notification_template_custom_big = 2131427453;
			public const int notification_template_icon_group = 2131427454;
			public const int notification_template_lines_media = 2131427455;
			public const int notification_template_media = 2131427456;
			public const int notification_template_media_custom = 2131427457;
			public const int notification_template_part_chronometer = 2131427458;
			public const int notification_template_part_time = 2131427459;
			public const int nudge_dialog = 2131427460;
			public const int nudge_motivation_dialog = 2131427461;
			public const int nudging_main_layout = 2131427462;
			public const int pairing_flow_prepare_layout = 2131427463;
			public const int pairing_flow_scan_overview_layout = 2131427464;
			public const int personal_layout = 2131427465;
			public const int personal_main_layout = 2131427466;
			public const int preset_item = 2131427467;
			public const int preset_rename_container = 2131427468;
			public const int preset_rename_layout = 2131427469;
			public const int program_overview_section = 2131427470;
			public const int reconnect_layout = 2131427471;
			public const int rft_package_details_for_debugging_purpose_view = 2131427472;
			public const int rft_package_details_for_debugging_purpose_view_title_viewholder = 2131427473;
			public const int rft_package_details_for_debugging_purpose_view_value_viewholder = 2131427474;
			public const int rfu_download_check = 2131427475;
			public const int rfx_before_install_bluetooth_error = 2131427478;
			public const int rfx_before_install_error = 2131427479;
			public const int rfx_be_aware = 2131427476;
			public const int rfx_be_aware_brand = 2131427477;
			public const int rfx_check = 2131427480;
			public const int select_dialog_item_material = 2131427481;
			public const int select_dialog_multichoice_material = 2131427482;
			public const int select_dialog_singlechoice_material = 2131427483;
			public const int session_ended_layout = 2131427484;
			public const int slider_pair_streamer = 2131427485;
			public const int slider_pair_volume = 2131427486;
			public const int smart_button_item = 2131427487;
			public const int splash_screen = 2131427488;
			public const int support_simple_spinner_dropdown_item = 2131427489;
			public const int testpage1_layout = 2131427490;
			public const int testpage2_layout = 2131427491;
			public const int testpage3_layout = 2131427492;
			public const int testpage4_layout = 2131427493;
			public const int testpage5_layout = 2131427494;
			public const int testpage6_layout = 2131427495;
			public const int testpage7_layout = 2131427496;
			public const int testpages_layout = 2131427500;
			public const int testpage_hi_setting_item = 2131427497;
			public const int testpage_hi_setting_section = 2131427498;
			public const int testpage_program_item = 2131427499;
			public const int volume_slider = 2131427501;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
		
		public partial class Mipmap {
			
			public const int app_icon_back = 2131492864;
			public const int app_icon_front = 2131492865;
			public const int app_icon_s = 2131492866;
			
			static Mipmap() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Mipmap() {
			}
		}
		
		public partial class Raw {
			
			public const int notification = 2131558400;
			public const int startsound = 2131558401;
			
			static Raw() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Raw() {
			}
		}
		
		public partial class String {
			
			public const int abc_action_bar_home_description = 2131623936;
			public const int abc_action_bar_up_description = 2131623937;
			public const int abc_action_menu_overflow_description = 2131623938;
			public const int abc_action_mode_done = 2131623939;
			public const int abc_activitychooserview_choose_application = 2131623941;
			public const int abc_activity_chooser_view_see_all = 2131623940;
			public const int abc_capital_off = 2131623942;
			public const int abc_capital_on = 2131623943;
			public const int abc_font_family_body_1_material = 2131623944;
			public const int abc_font_family_body_2_material = 2131623945;
			public const int abc_font_family_button_material = 2131623946;
			public const int abc_font_family_caption_material = 2131623947;
			public const int abc_font_family_display_1_material = 2131623948;
			public const int abc_font_family_display_2_material = 2131623949;
			public const int abc_font_family_display_3_material = 2131623950;
			public const int abc_font_family_display_4_material = 2131623951;
			public const int abc_font_family_headline_material = 2131623952;
			public const int abc_font_family_menu_material = 2131623953;
			public const int abc_font_family_subhead_material = 2131623954;
			public const int abc_font_family_title_material = 2131623955;
			public const int abc_menu_alt_shortcut_label = 2131623956;
			public const int abc_menu_ctrl_shortcut_label = 2131623957;
			public const int abc_menu_delete_shortcut_label = 2131623958;
			public const int abc_menu_enter_shortcut_label = 2131623959;
			public const int abc_menu_function_shortcut_label = 2131623960;
			public const int abc_menu_meta_shortcut_label = 2131623961;
			public const int abc_menu_shift_shortcut_label = 2131623962;
			public const int abc_menu_space_shortcut_label = 2131623963;
			public const int abc_menu_sym_shortcut_label = 2131623964;
			public const int abc_prepend_shortcut_label = 2131623965;
			public const int abc_searchview_description_clear = 2131623967;
			public const int abc_searchview_description_query = 2131623968;
			public const int abc_searchview_description_search = 2131623969;
			public const int abc_searchview_description_submit = 2131623970;
			public const int abc_searchview_description_voice = 2131623971;
			public const int abc_search_hint = 2131623966;
			public const int abc_shareactionprovider_share_with = 2131623972;
			public const int abc_shareactionprovider_share_with_application = 2131623973;
			public const int abc_toolbar_collapse_description = 2131623974;
			public const int appbar_scrolling_view_behavior = 2131623976;
			public const int app_name = 2131623975;
			public const int bottom_sheet_behavior = 2131623977;
			public const int character_counter_content_description = 2131623978;
			public const int character_counter_pattern = 2131623979;
			public const int common_google_play_services_enable_button = 2131623980;
			public const int common_google_play_services_enable_text = 2131623981;
			public const int common_google_play_services_enable_title = 2131623982;
			public const int common_google_play_services_install_button = 2131623983;
			public const int common_google_play_services_install_text = 2131623984;
			public const int common_google_play_services_install_title = 2131623985;
			public const int common_google_play_services_notification_channel_name = 2131623986;
			public const int common_google_play_services_notification_ticker = 2131623987;
			public const int common_google_play_services_unknown_issue = 2131623988;
			public const int common_google_play_services_unsupported_text = 2131623989;
			public const int common_google_play_services_update_button = 2131623990;
			public const int common_google_play_services_update_text = 2131623991;
			public const int common_google_play_services_update_title = 2131623992;
			public const int common_google_play_services_updating_text = 2131623993;
			public const int common_google_play_services_wear_update_text = 2131623994;
			public const int common_open_on_phone = 2131623995;
			public const int common_signin_button_text = 2131623996;
			public const int common_signin_button_text_long = 2131623997;
			public const int fab_transformation_scrim_behavior = 2131623998;
			public const int fab_transformation_sheet_behavior = 2131623999;
			public const int fcm_fallback_notification_channel_label = 2131624000;
			public const int firebase_database_url = 2131624001;
			public const int gcm_defaultSenderId = 2131624002;
			public const int google_storage_bucket = 2131624003;
			public const int hide_bottom_view_on_scroll_behavior = 2131624004;
			public const int library_name = 2131624005;
			public const int ll_app_key = 2131624006;
			public const int ll_test_mode_url_scheme = 2131624007;
			public const int mtrl_chip_close_icon_content_description = 2131624008;
			public const int password_toggle_content_description = 2131624009;
			public const int path_password_eye = 2131624010;
			public const int path_password_eye_mask_strike_through = 2131624011;
			public const int path_password_eye_mask_visible = 2131624012;
			public const int path_password_strike_through = 2131624013;
			public const int project_id = 2131624014;
			public const int redirect_application_id = 2131624015;
			public const int search_menu_title = 2131624016;
			public const int status_bar_notification_info_overflow = 2131624017;
			
			static String() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
		}
	}
}
#pragma warning restore 1591
