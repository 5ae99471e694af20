// the plugin's callback without arguments (readiness, ads, in-apps, logins)
public delegate void AdAction();
