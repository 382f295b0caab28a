-- Instrument Rating (IFR) learning content, version 1: the whole content database.
CREATE TABLE chapter(id INTEGER PRIMARY KEY, number INTEGER NOT NULL, name TEXT NOT NULL);
CREATE TABLE acs_code(id INTEGER PRIMARY KEY, code TEXT NOT NULL, description TEXT);
CREATE TABLE learning_code(id INTEGER PRIMARY KEY, code TEXT NOT NULL, description TEXT);
CREATE TABLE figure(id INTEGER PRIMARY KEY, name TEXT NOT NULL, file TEXT NOT NULL);
-- figures_in_options: 1 when the question's figures show the answer options; audio: file name in the files folder
CREATE TABLE question(id INTEGER PRIMARY KEY, chapter_id INTEGER NOT NULL, acs_code_id INTEGER, faa_id TEXT, checkride_id INTEGER, text TEXT NOT NULL, explanation TEXT, reference TEXT, figures_in_options INTEGER NOT NULL DEFAULT 0, audio TEXT);
-- position: 0 for A, 1 for B, 2 for C
CREATE TABLE answer(question_id INTEGER NOT NULL, position INTEGER NOT NULL, text TEXT NOT NULL, correct INTEGER NOT NULL DEFAULT 0, PRIMARY KEY(question_id, position));
CREATE TABLE question_test(question_id INTEGER NOT NULL, test_id INTEGER NOT NULL, PRIMARY KEY(question_id, test_id));
CREATE TABLE question_figure(question_id INTEGER NOT NULL, figure_id INTEGER NOT NULL, PRIMARY KEY(question_id, figure_id));
CREATE TABLE question_learning_code(question_id INTEGER NOT NULL, learning_code_id INTEGER NOT NULL, PRIMARY KEY(question_id, learning_code_id));

INSERT INTO chapter VALUES
(11, 1, 'Flight Instruments'),
(12, 2, 'IFR Regulations and ATC'),
(13, 3, 'Instrument Approaches');

INSERT INTO acs_code VALUES
(11, 'IR.I.A.K1', 'Instrument rating privileges, limitations and currency'),
(12, 'IR.I.B.K1', 'Weather information and alternate requirements for IFR flight'),
(13, 'IR.II.B.K1', 'Flight instruments: operation and errors'),
(14, 'IR.III.A.K1', 'ATC clearances, reports and procedures'),
(15, 'IR.VI.A.K1', 'Nonprecision approach procedures'),
(16, 'IR.VI.B.K1', 'Precision approach procedures');

INSERT INTO learning_code VALUES
(11, 'PLT337', 'Recall flight instruments - pitot-static system'),
(12, 'PLT215', 'Recall flight instruments - magnetic compass'),
(13, 'PLT300', 'Recall VOR - receiver checks'),
(14, 'PLT118', 'Interpret attitude indicator indications'),
(15, 'PLT442', 'Recall regulations - IFR currency'),
(16, 'PLT379', 'Recall regulations - alternate airport requirements'),
(17, 'PLT430', 'Recall regulations - minimum IFR altitudes'),
(18, 'PLT421', 'Recall ATC reporting procedures'),
(19, 'PLT276', 'Interpret ILS and HSI indications'),
(20, 'PLT170', 'Recall approach minimums - DA and MDA'),
(21, 'PLT083', 'Interpret instrument approach charts');

INSERT INTO figure VALUES
(11, 'Figure 81', 'fig81.png'),
(12, 'Figure 125', 'fig125.png'),
(13, 'Figure 150', 'fig150.png');

INSERT INTO question VALUES
(201, 11, 13, 'IFR-201', 2201, 'If both the ram air input and the drain hole of the pitot system are blocked, the airspeed indicator will',
 'With the pitot pressure trapped, only the static pressure changes: the airspeed indicator acts like an <b>altimeter</b>, reading higher in a climb and lower in a descent.', 'FAA-H-8083-15 (Flight Instruments)', 0, 'ifr-instruments.wav'),
(202, 11, 13, 'IFR-202', 2202, 'In the Northern Hemisphere, the magnetic compass will initially indicate a turn in the opposite direction when a turn is started from a heading of',
 'Northerly turning error: starting a turn from a <b>north</b> heading the compass first swings the opposite way; from south it leads the turn.', 'FAA-H-8083-15 (Flight Instruments)', 0, 'ifr-instruments.wav'),
(203, 11, 13, 'IFR-203', 2203, 'When using a VOT to make a VOR receiver check, the CDI should be centered and the OBS should indicate that the aircraft is on the',
 'A VOT radiates the 360 radial in every direction: with the CDI centered the OBS reads 0&deg; FROM (or 180&deg; TO), within 4&deg;.', '14 CFR 91.171; AIM 1-1-4', 0, 'ifr-instruments.wav'),
(204, 11, 13, 'IFR-204', 2204, '(Refer to Figure 150.) Which illustration indicates the airplane is in a climbing turn to the right?',
 'Illustration 2 shows the miniature airplane above the horizon line with the right wing low.', 'FAA-H-8083-15 (Attitude Instrument Flying)', 1, NULL),
(205, 12, 11, 'IFR-205', 2205, 'To meet the instrument experience requirements to act as pilot in command under IFR, within the preceding 6 calendar months a pilot must have performed and logged',
 'Instrument currency: six instrument approaches, holding procedures and tasks, and intercepting and tracking courses through the use of navigational electronic systems.', '14 CFR 61.57(c)', 0, 'ifr-regs.wav'),
(206, 12, 12, 'IFR-206', 2206, 'An alternate airport is not required on a domestic IFR flight plan if, from 1 hour before to 1 hour after the estimated time of arrival, the destination forecast is a ceiling of at least',
 'The 1-2-3 rule: 1 hour either side of the ETA, a ceiling of at least <b>2,000 feet</b> and a visibility of at least <b>3 statute miles</b>.', '14 CFR 91.169', 0, 'ifr-regs.wav'),
(207, 12, 14, 'IFR-207', 2207, 'Except for takeoff and landing, what is the minimum altitude for IFR flight over designated mountainous terrain when no other altitude is prescribed?',
 '2,000 feet above the highest obstacle within a horizontal distance of 4 nautical miles from the course (1,000 feet elsewhere).', '14 CFR 91.177', 0, 'ifr-regs.wav'),
(208, 12, 14, 'IFR-208', 2208, 'Which report should be made to ATC without a specific request when not in radar contact?',
 'When not in radar contact, report leaving the final approach fix inbound on a nonprecision approach. A corrected estimate is due when an estimate is in error by more than 3 minutes.', 'AIM 5-3-3', 0, NULL),
(209, 13, 16, 'IFR-209', 2209, '(Refer to Figure 81.) On an ILS approach the HSI shows the course deviation bar two dots to the left and the glide slope pointer two dots below center. Where is the aircraft?',
 'The needles point to the course and the glide slope: the localizer is to the left (the aircraft is right of it) and the glide slope is below (the aircraft is above it).', 'FAA-H-8083-15 (Navigation Systems)', 0, NULL),
(210, 13, 16, 'IFR-210', 2210, 'What is the difference between a decision altitude (DA) and a minimum descent altitude (MDA)?',
 'A DA is used on approaches with vertical guidance; an MDA on approaches without vertical guidance, where the pilot levels off until the missed approach point.', 'FAA-H-8083-16 (Approaches)', 0, 'ifr-approach.wav'),
(211, 13, 15, 'IFR-211', 2211, '(Refer to Figure 125.) The approach chart shows the note NoPT on the arrival route from the feeder fix. What should the pilot do when arriving on that route?',
 'NoPT means no procedure turn: proceed straight in. A procedure turn on that route needs a clearance from ATC.', '14 CFR 91.175(j)', 0, NULL),
(212, 13, 15, 'IFR-212', 2212, 'When may a pilot descend below the MDA on a nonprecision approach?',
 'Only when the aircraft is continuously in a position to descend to a landing using normal maneuvers, the flight visibility is not less than prescribed and the runway environment is in sight.', '14 CFR 91.175(c)', 0, 'ifr-approach.wav');

INSERT INTO answer VALUES
(201, 0, 'drop to zero.', 0), (201, 1, 'react as an altimeter.', 1), (201, 2, 'show no change during climbs or descents.', 0),
(202, 0, 'north.', 1), (202, 1, 'south.', 0), (202, 2, 'east.', 0),
(203, 0, '090 radial.', 0), (203, 1, '180 radial.', 0), (203, 2, '360 radial.', 1),
(204, 0, 'Illustration 1.', 0), (204, 1, 'Illustration 2.', 1), (204, 2, 'Illustration 3.', 0),
(205, 0, 'six instrument approaches, holding procedures, and intercepting and tracking courses.', 1),
(205, 1, 'six instrument approaches and three hours of instrument time.', 0),
(205, 2, 'six instrument approaches, one hold and a flight review.', 0),
(206, 0, '1,000 feet and a visibility of 3 statute miles.', 0), (206, 1, '2,000 feet and a visibility of 3 statute miles.', 1),
(206, 2, '2,000 feet and a visibility of 2 statute miles.', 0),
(207, 0, '1,000 feet above the highest obstacle within 4 NM of the course.', 0),
(207, 1, '2,000 feet above the highest obstacle within 4 NM of the course.', 1),
(207, 2, '2,000 feet above the highest obstacle within 5 NM of the course.', 0),
(208, 0, 'Entering instrument meteorological conditions.', 0), (208, 1, 'Leaving the final approach fix inbound on a nonprecision approach.', 1),
(208, 2, 'Correcting an ETA any time a previous ETA is in error by more than 2 minutes.', 0),
(209, 0, 'Right of the localizer and above the glide slope.', 1), (209, 1, 'Left of the localizer and below the glide slope.', 0),
(209, 2, 'Right of the localizer and below the glide slope.', 0),
(210, 0, 'A DA applies to approaches with vertical guidance, an MDA to approaches without it.', 1),
(210, 1, 'A DA is measured above the runway, an MDA above mean sea level.', 0),
(210, 2, 'A DA applies only to Category II and III approaches.', 0),
(211, 0, 'Fly the procedure turn unless ATC clears a straight-in approach.', 0),
(211, 1, 'Proceed straight in; a procedure turn requires a clearance from ATC.', 1),
(211, 2, 'Fly the procedure turn to lose altitude.', 0),
(212, 0, 'When the runway environment is in sight and the aircraft is continuously in a position to descend to a landing using normal maneuvers.', 1),
(212, 1, 'When the approach lights are in sight, regardless of the flight visibility.', 0),
(212, 2, 'When the missed approach point has been reached.', 0);

INSERT INTO question_test VALUES
(201, 3), (202, 3), (203, 3), (204, 3), (205, 3), (206, 3), (207, 3), (208, 3), (209, 3), (210, 3), (211, 3), (212, 3),
(201, 4), (202, 4), (203, 4), (205, 4), (206, 4), (207, 4), (209, 4), (210, 4), (212, 4);

INSERT INTO question_figure VALUES (204, 13), (209, 11), (211, 12);

INSERT INTO question_learning_code VALUES
(201, 11), (202, 12), (203, 13), (204, 14), (205, 15), (206, 16), (207, 17), (208, 18), (209, 19), (210, 20), (211, 21), (212, 20), (212, 21);
