// where the player is: the plugin shows no ads during gameplay
public enum PMGameState {
    main_menu,
    gameplay,
    store
}
