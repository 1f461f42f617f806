// The app's service worker. The browser compares this file on each visit; a changed copy is a new version,
// which the page reports through registerForUpdateAvailableNotification. Change the version to publish one.
const version = '1';
self.addEventListener('install', () => { });
self.addEventListener('activate', event => event.waitUntil(self.clients.claim()));
