CREATE TABLE IF NOT EXISTS users (
  id TEXT PRIMARY KEY,
  session_id TEXT NOT NULL DEFAULT '',
  token TEXT NOT NULL DEFAULT '',
  sytarex_id TEXT NOT NULL DEFAULT '',
  expires_at INTEGER NOT NULL DEFAULT -1
);
CREATE TABLE IF NOT EXISTS notifications (
  id TEXT PRIMARY KEY,
  status TEXT NOT NULL,
  message_type TEXT NOT NULL,
  recipient TEXT NOT NULL,
  sender TEXT NOT NULL,
  body TEXT NOT NULL,
  created_date TEXT NOT NULL,
  last_modified_date TEXT NOT NULL
);
